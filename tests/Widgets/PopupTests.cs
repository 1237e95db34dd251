/*
 * Popup tests create pop-ups with Engine.Create, add a PopupExtension to each, and call Open and
 * Close on it. They then check the instance state and the static open count and queue on Popup.
 * xUnit builds a new class instance for every test, so the constructor's reset runs before each
 * one. The theory checks which properties move while each OpeningType opens, and that a reopen
 * during a close ends fully shown. The fact checks the order of the open queue.
 */
using System.Collections.Generic;
using System.Reflection;
using StandIn;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class PopupTests
{
    public PopupTests()
    {
        Engine.Reset();
        // The open count and queue are static, as in the game; each test starts with none open.
        typeof(Popup).GetField("_nbOpened", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
        Popup._openQueue.Clear();
    }

    static PopupExtension NewPopup(OpeningType type = OpeningType.Fade)
    {
        var popup = Engine.Create<Popup>();
        popup.OpeningType = type;
        ((RectTransform)popup.transform.Find("scaledRoot")).sizeDelta = new Vector2(200, 100);
        // The 200 by 100 size set above gives a slide some distance to travel, and Near's bound of
        // 200 covers the larger side.
        return popup.gameObject.AddComponent<PopupExtension>();
    }

    [Theory]
    [InlineData(OpeningType.Fade, "alpha")]
    [InlineData(OpeningType.ExpandY, "scale.y")]
    [InlineData(OpeningType.ExpandX, "scale.x")]
    [InlineData(OpeningType.SideSlide, "pos.x")]
    [InlineData(OpeningType.BottomSlide, "pos.y")]
    [InlineData(OpeningType.Pop, "scale.x scale.y")]
    [InlineData(OpeningType.PopBack, "scale.x scale.y")]
    [InlineData(OpeningType.Scale, "scale.x scale.y")]
    public void OpensAndClosesAsItsOpeningTypeNames(OpeningType type, string animated)
    {
        var popup = NewPopup(type);
        var root = popup.transform.Find("root").gameObject;
        var darkBG = popup.transform.Find("darkBG").gameObject;
        var scaledRoot = (RectTransform)popup.transform.Find("scaledRoot");
        var group = popup.GetComponentInChildren<CanvasGroup>();
        // Names each property still away from rest: alpha below 1, a scale axis below 1, or a
        // nonzero anchored position on either axis.
        string Moving() => string.Join(" ", new List<string>
        {
            group.alpha < 1 ? "alpha" : null, scaledRoot.localScale.x < 1 ? "scale.x" : null, scaledRoot.localScale.y < 1 ? "scale.y" : null,
            scaledRoot.anchoredPosition.x != 0 ? "pos.x" : null, scaledRoot.anchoredPosition.y != 0 ? "pos.y" : null,
        }.FindAll(s => s != null));
        // On a screen-space canvas the pop-up sits at the screen's centre; a slide stays within its own size of rest.
        popup.transform.position = new Vector3(960, 540);
        void Near() => Assert.InRange(scaledRoot.anchoredPosition.magnitude, 0, 200);

        popup.Open();
        // One frame in, the properties named by animated are away from rest. After 0.5 s all of
        // them are back.
        Engine.Frame();
        Assert.True(popup.IsOpen && Popup.IsAnyPopupOpened && root.activeSelf && darkBG.activeSelf);
        Assert.Equal(animated, Moving());
        Near();
        Engine.Run(0.5f);
        Assert.Equal("", Moving());

        popup.Close();
        // IsOpen and IsAnyPopupOpened turn false as soon as Close is called, before the closing
        // animation ends.
        Assert.False(popup.IsOpen || Popup.IsAnyPopupOpened);
        // Reopened while still closing, it ends fully shown again.
        Engine.Run(0.1f);
        Near();
        popup.Open();
        Engine.Run(0.5f);
        Assert.Equal("", Moving());
        popup.Close();
        Engine.Run(0.5f);
        Assert.False(root.activeSelf || darkBG.activeSelf);
    }

    [Fact]
    public void PopupsAskedForWhileOneIsOpenOpenOneByOneAsEachCloses()
    {
        var first = NewPopup();
        var second = NewPopup();
        var third = NewPopup();
        // The first call opens straight away because nothing is open, and the next two are queued.
        Popup.OpenOrAddToQueue(first.Open);
        Popup.OpenOrAddToQueue(second.Open);
        Popup.OpenOrAddToQueue(third.Open);
        Assert.True(first.IsOpen);
        Assert.False(second.IsOpen || third.IsOpen);

        // Each Close opens the next queued pop-up, so second opens now and third waits.
        first.Close();
        Assert.True(second.IsOpen && Popup.IsAnyPopupOpened);
        Assert.False(third.IsOpen);
        second.Close();
        third.Close();
        Assert.False(Popup.IsAnyPopupOpened);

        // A queued action that closes another pop-up runs once, and that close opens the next in the queue.
        var runs = 0;
        first.Open();
        second.Open();
        Popup.OpenOrAddToQueue(() => { runs++; if (second.IsOpen) second.Close(); });
        Popup.OpenOrAddToQueue(third.Open);
        // Closing first runs the queued action, which closes second, and that close in turn runs
        // third.Open. runs equal to 1 shows the action did not run a second time.
        first.Close();
        Assert.Equal(1, runs);
        Assert.True(third.IsOpen);
    }
}
