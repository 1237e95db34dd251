/*
 * Small widget tests each create a component with Engine.Create, add typed children to it through
 * Child, advance with Engine.Run or Engine.Frame, and compare what results. They cover the input
 * blockers' shared count, the composite fader, safe areas, a scroll rect linked to a slider, an
 * image outline material, a pulsing indicator, rotating objects, rect offsets and the sfx mute.
 * The constructor resets the engine before each test.
 */
using System.Collections.Generic;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class SmallWidgetTests
{
    public SmallWidgetTests() => Engine.Reset();

    static T Child<T>(Component parent) where T : Component
    {
        // The new object gets a RectTransform, so anchors and offsets work on it under a canvas.
        var go = new GameObject(typeof(T).Name, typeof(RectTransform), typeof(T));
        go.transform.SetParent(parent.transform);
        return go.GetComponent<T>();
    }

    [Fact]
    public void InputBlockersBlockWhileThePointerIsOverAnyOfThem()
    {
        // Blocking is a static count, and resetting it drops anything earlier tests left behind.
        InputBlocker.ResetCount();
        var a = Engine.Create<InputBlocker>();
        var b = Engine.Create<InputBlocker>();
        Pointer.Enter(a.gameObject);
        Pointer.Enter(b.gameObject);
        Pointer.Exit(a.gameObject);
        Assert.True(InputBlocker.BlockInput);
        // a has already been exited, so disabling b while the pointer is over it returns the last
        // hold and BlockInput turns false.
        b.gameObject.SetActive(false);
        Assert.False(InputBlocker.BlockInput);
        // Enabled and disabled again without the pointer, it gives nothing back a second time.
        b.gameObject.SetActive(true);
        b.gameObject.SetActive(false);
        Pointer.Enter(a.gameObject);
        Assert.True(InputBlocker.BlockInput);
    }

    [Fact]
    public void CompositeFaderFadesSpritesTextsAndMasksAsOne()
    {
        var fader = Engine.Create<CompositeFader>();
        var sprite = Child<SpriteRenderer>(fader);
        var mask = Child<SpriteMask>(Child<Transform>(fader));
        var text = Child<TextMeshPro>(fader);
        fader.DOFade(0.25f, 1);
        Engine.Run(1.1f);
        // Fading to 0.25 sets the sprite and text alpha to 0.25, while the mask's alphaCutoff goes
        // the other way, to 1 - 0.25 = 0.75. The mask sits one level deeper, under a nested
        // Transform.
        Assert.Equal((0.25f, 0.25f, 0.75f), (sprite.color.a, text.color.a, mask.alphaCutoff));
    }

    [Fact]
    public void SafeAreaFitsItsAnchorsToTheScreensSafeArea()
    {
        Engine.Create<SafeAreasController>();
        var safeArea = Child<SafeArea>(Engine.Create<Canvas>());
        var rt = (RectTransform)safeArea.transform;
        // The anchors are set to the centre so that one frame is seen to change them. Anchors of 0
        // to 1 mean the screen's safe area here covers the whole screen.
        rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
        Engine.Frame();
        Assert.Equal((Vector2.zero, Vector2.one), (rt.anchorMin, rt.anchorMax));
        Assert.Contains(safeArea, SafeAreasController.Instance.SafeAreas);
        Assert.True(SafeAreasController.Instance.IsBigScreen());
    }

    [Fact]
    public void FlexibleScrollRectKeepsScrollAndSliderTogether()
    {
        var bySlider = Engine.Create<FlexibleScrollRect>();
        var byScroll = Engine.Create<FlexibleScrollRect>();
        bySlider.Reset();
        byScroll.Reset();
        // Holding the slider drives the scroll, and holding the scroll drives the slider. Six
        // seconds lets each one follow its partner, here to 0 and to 0.5.
        bySlider.OnSliderHold();
        bySlider.Slider.value = 0;
        byScroll.OnScrollHold();
        byScroll.verticalNormalizedPosition = 0.5f;
        Engine.Run(6);
        Assert.InRange(bySlider.verticalNormalizedPosition, 0, 0.01f);
        Assert.InRange(byScroll.Slider.value, 0.49f, 0.51f);

        // Reset with a value sets the slider and the scroll to it at once, without waiting.
        byScroll.Reset(0.2f);
        Assert.Equal((0.2f, 0.2f), (byScroll.Slider.value, byScroll.verticalNormalizedPosition));

        // A slider assigned in the inspector outside the scroll rect is the one it keeps.
        var go = new GameObject("scroll");
        // A component added to an inactive object starts up only when the object is activated, so
        // the slider assigned here is in place by then, and Reset(0.4) moves that outside slider.
        go.SetActive(false);
        var scroll = go.AddComponent<FlexibleScrollRect>();
        scroll.Slider = byScroll.Slider;
        go.SetActive(true);
        scroll.Reset(0.4f);
        Assert.Equal(0.4f, byScroll.Slider.value);
    }

    [Fact]
    public void ImageOutlineGivesItsImageAGlowMaterialUpdatedWhenTheImageColourChanges()
    {
        var image = Engine.Create<Image>();
        var outline = image.gameObject.AddComponent<ImageOutline>();
        // Adding ImageOutline gives the image a material using the "Custom/UIBorderGlow" shader
        // with an outline width of 0.15.
        var material = image.material;
        Assert.Equal(("Custom/UIBorderGlow", 0.15f), (material.shader.name, material.GetFloat("_OutlineWidth")));
        outline.Intensity = 2;
        // The colour change is what the next frame reacts to, writing Intensity 2 into
        // _OutlineIntensity.
        image.color = Color.red;
        Engine.Frame();
        Assert.Equal(2, material.GetFloat("_OutlineIntensity"));
    }

    [Fact]
    public void PulsatingIndicatorPulsesOnlyWhileActive()
    {
        var indicator = Engine.Create<PulsatingIndicator>();
        var alphas = new List<string>();
        // Each sample advances the engine by the given time and records the alpha to one decimal
        // place.
        void Sample(float seconds) { Engine.Run(seconds); alphas.Add(indicator.Graphic.color.a.ToString("0.0")); }
        Sample(0.5f);
        indicator.Activate(true);
        Sample(1);
        Sample(1);
        Sample(1);
        indicator.Activate(false);
        Sample(0.5f);
        indicator.Activate(true);
        Sample(0.5f);
        // Before activation the alpha stays at 0. While active it reads 1, 0 and 1 at whole
        // seconds. Half a second after deactivating it reads 1, and half a second after
        // reactivating it reads 0.5.
        Assert.Equal("0.0 1.0 0.0 1.0 1.0 0.5", string.Join(" ", alphas));
    }

    [Fact]
    public void PivoterMiroitingAndRotatingSunsTurnAtTheirSpeeds()
    {
        var pivoter = Engine.Create<Pivoter>();
        pivoter.Speed = 90;
        var miroiting = Engine.Create<Miroiting>();
        (miroiting.Speed, miroiting.Amp) = (1, 20);
        var suns = Engine.Create<RotatingSuns>();
        (suns.SmallSpeed, suns.AlternateSpeed, suns.BigSpeed) = (10, 20, 30);
        Engine.Run(1);
        // After one second the pivoter at 90 degrees per second has z at 90. Miroiting has x and z
        // at 10 and y at 20 × sin(Time.time). Each sun's z equals its speed times one second.
        Assert.Equal("(0.00, 0.00, 90.00)", pivoter.transform.localEulerAngles.ToString());
        Assert.Equal($"(10.00, {20 * Mathf.Sin(Time.time):F2}, 10.00)", miroiting.transform.localEulerAngles.ToString());
        Assert.Equal("10 20 30", $"{suns.SmallSun.eulerAngles.z:0} {suns.AlternateSun.eulerAngles.z:0} {suns.BigSun.eulerAngles.z:0}");
    }

    [Fact]
    public void OffsetsSetAndSumInsetsUpToTheCanvas()
    {
        var canvas = Engine.Create<CanvasScaler>();
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(1000, 500);
        var panel = Child<RectTransform>(canvas);
        (panel.anchorMin, panel.anchorMax) = (new Vector2(0.1f, 0), new Vector2(1, 0.75f));
        // Offsets are listed as top, right, bottom, left, which is the order checked in the
        // asserts below.
        panel.SetOffsets(new Offsets(5, 0, 10, 0));
        var item = Child<RectTransform>(panel);
        (item.anchorMin, item.anchorMax) = (Vector2.zero, Vector2.one);
        item.SetOffsets(new Offsets(1, 2, 3, 4) - new Offsets(0, 0, 0, 1).GetHorizontal());

        var own = new Offsets(item);
        Assert.Equal((1f, 2f, 3f, 3f), (own.Top, own.Right, own.Bottom, own.Left));
        var fromCanvas = item.GetOffsetFromCanvas();
        // These are the panel's insets in the 1000 by 500 canvas, without the item's own: top 500
        // × 0.25 + 5 = 130, right 0, bottom 10, left 1000 × 0.1 = 100.
        Assert.Equal((130f, 0f, 10f, 100f), (fromCanvas.Top, fromCanvas.Right, fromCanvas.Bottom, fromCanvas.Left));
    }

    [Fact]
    public void SfxManagerPlaysClipsUnlessMuted()
    {
        var sfx = Engine.Create<SfxManager>();
        SfxManager.Instance.PlaySfx(sfx.ClickMain);
        // ClickMain plays first. Once Mute is set, the Cancel request leaves ClickMain as the
        // player's clip.
        sfx.Mute = true;
        SfxManager.Instance.PlaySfx(sfx.Cancel);
        Assert.Same(sfx.ClickMain, sfx.SfxPlayer.clip);
    }
}
