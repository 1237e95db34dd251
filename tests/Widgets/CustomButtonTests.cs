/*
 * Custom button tests build a button from the "Button" prefab, fill its private inspector fields
 * by reflection, and instantiate a copy. They then drive the copy with Pointer events and
 * Engine.Run. One test checks the order of the observable streams and the disabled state. The
 * theory checks the press or hover look for each animation flag and the return to the resting look
 * on release.
 */
using System.Collections.Generic;
using R3;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class CustomButtonTests
{
    // The button as its prefab sets it up in the inspector: one overlay, the chosen animations.
    static CustomButton NewButton(ButtonAnimationFlags press = 0, ButtonAnimationFlags hover = 0)
    {
        Engine.Reset();
        var prefab = Engine.Create<CustomButton>("Button");
        var overlay = new GameObject("overlay", typeof(Image));
        overlay.transform.SetParent(prefab.transform);
        // The non-public instance fields are written on the prefab before Instantiate, so the copy
        // starts with them exactly as if they had been set in the inspector.
        void Set(string field, object value) => typeof(CustomButton).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(prefab, value);
        Set("overlays", new List<Image> { overlay.GetComponent<Image>() });
        Set("pressAnimation", press);
        Set("hoverAnimation", hover);
        Set("pressTextColor", Color.red);
        Set("hoverTextColor", Color.green);
        Set("hoverMoveOffset", new Vector2(0, 4));
        Set("hoverOverlayColor", Color.green);
        // Because NewButton calls Engine.Reset, every test that uses it starts on a fresh engine.
        return Object.Instantiate(prefab);
    }

    [Fact]
    public void StreamsFireOnlyWhileEnabled()
    {
        var button = NewButton(press: ButtonAnimationFlags.Scale);
        var seen = new List<string>();
        button.OnPointerEnterObservable.Subscribe(_ => seen.Add("enter"));
        button.OnPointerDownObservable.Subscribe(_ => seen.Add("down"));
        button.OnPointerUpObservable.Subscribe(_ => seen.Add("up"));
        button.OnClickObservable.Subscribe(_ => seen.Add("click"));
        button.OnPointerExitObservable.Subscribe(_ => seen.Add("exit"));
        var go = button.gameObject;
        var disabledOverlay = button.transform.Find("disabledOverlay").gameObject;

        Pointer.Enter(go);
        Pointer.Click(go);
        Pointer.Exit(go);
        // A single Pointer.Click raises down, then up, then click, all between enter and exit.
        Assert.Equal("enter down up click exit", string.Join(" ", seen));

        // Turned off while held down: the press animation is released, the overlay shows, nothing more is raised.
        Pointer.Down(go);
        Engine.Run(0.2f);
        button.Enabled = false;
        Engine.Run(0.2f);
        Assert.Equal(Vector3.one.ToString(), button.transform.Find("root").localScale.ToString());
        Assert.True(disabledOverlay.activeSelf);
        Pointer.Enter(go);
        Pointer.Click(go);
        // Only the "down" sent before the button was disabled is added. The enter and click while
        // disabled raise nothing.
        Assert.Equal("enter down up click exit down", string.Join(" ", seen));

        button.Enabled = true;
        Assert.False(disabledOverlay.activeSelf);
    }

    /// <summary>
    /// Expected values follow NewButton's settings. Hover offset is the (0, 4) hoverMoveOffset and
    /// press offset moves the root by (-2, -5). Scale is 0.95 on press and 1.05 on hover. Overlay
    /// gives white at half alpha. Text is red on press and green on hover. OverlayColor on hover is
    /// green, and combined with Overlay it is green at half alpha. A null expectation means the
    /// look does not change.
    /// </summary>
    [Theory]
    [InlineData(ButtonAnimationFlags.Offset, false, "(-2.00, -5.00, 0.00)")]
    [InlineData(ButtonAnimationFlags.Offset, true, "(0.00, 4.00, 0.00)")]
    [InlineData(ButtonAnimationFlags.Scale, false, "(0.95, 0.95, 0.95)")]
    [InlineData(ButtonAnimationFlags.Scale, true, "(1.05, 1.05, 1.05)")]
    [InlineData(ButtonAnimationFlags.Overlay, false, "RGBA(1.000, 1.000, 1.000, 0.500)")]
    [InlineData(ButtonAnimationFlags.TextColor, false, "RGBA(1.000, 0.000, 0.000, 1.000)")]
    [InlineData(ButtonAnimationFlags.TextColor, true, "RGBA(0.000, 1.000, 0.000, 1.000)")]
    [InlineData(ButtonAnimationFlags.OverlayColor, true, "RGBA(0.000, 1.000, 0.000, 1.000)")]
    [InlineData(ButtonAnimationFlags.Overlay | ButtonAnimationFlags.OverlayColor, true, "RGBA(0.000, 1.000, 0.000, 0.500)")]
    [InlineData(ButtonAnimationFlags.None, false, null)]
    public void PressAndHoverAnimateWhatTheirFlagsNameAndReleaseBack(ButtonAnimationFlags flag, bool hover, string animated)
    {
        // The flag goes to either press or hover, with the other set to 0, so only one animation
        // can act.
        var button = NewButton(hover ? 0 : flag, hover ? flag : 0);
        var root = button.transform.Find("root");
        var overlay = button.transform.Find("overlay").GetComponent<Image>();
        var text = button.GetComponentInChildren<TextMeshProUGUI>();
        // Overlay, OverlayColor, their combination and None all fall to the overlay colour.
        string Look() => flag switch
        {
            ButtonAnimationFlags.Offset => root.localPosition.ToString(),
            ButtonAnimationFlags.Scale => root.localScale.ToString(),
            ButtonAnimationFlags.TextColor => text.color.ToString(),
            _ => overlay.color.ToString(),
        };
        string rest = Look();

        if (hover) Pointer.Enter(button.gameObject); else Pointer.Down(button.gameObject);
        // 0.3 s lets each tween finish before the look is compared, both after the press or hover
        // and after the release.
        Engine.Run(0.3f);
        Assert.Equal(animated ?? rest, Look());

        if (hover) Pointer.Exit(button.gameObject); else Pointer.Up(button.gameObject);
        Engine.Run(0.3f);
        Assert.Equal(rest, Look());
    }
}
