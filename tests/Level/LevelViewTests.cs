/*
 * Level view tests start "level_1" through LevelTests, advance time with Engine.Run, and check the
 * LevelState and CardViewsService that the level exposes. One test schedules a corruption change
 * and records R3's unhandled exceptions; the other pools card views partway through their
 * disappearance and checks them once they are handed out again.
 */
using System.Collections.Generic;
using System.Linq;
using LostFaces;
using LostFaces.Domain;
using R3;
using StandIn;
using Xunit;

[Collection("Engine")]
public class LevelViewTests
{
    static LevelState State => LevelTests.Level<LevelState>();

    [Fact]
    public void ACorruptionChangeWithNoSourceLandsWithoutAnError()
    {
        var errors = new List<System.Exception>();
        // The handler is registered inside Begin's callback, so an exception thrown in any R3
        // subscription during the level lands in errors instead of going unseen.
        LevelTests.Begin("level_1", () => ObservableSystem.RegisterUnhandledExceptionHandler(errors.Add));
        var corruption = State.Corruption;
        LevelTests.Level<ScheduledCommandService>().Schedule(new ModifyCorruptionCommand(5), 0.3f);
        Engine.Run(0.5f);
        Assert.Empty(errors);
        // The command fires at 0.3 s and the run lasts 0.5 s, so it has applied; the check uses >=
        // so that other corruption gained in that time does not break it.
        Assert.True(State.Corruption >= corruption + 5);
    }

    [Fact]
    public void AViewPooledWhileItDisappearsStaysShownForTheCardItIsReusedFor()
    {
        LevelTests.Begin("level_1");
        var views = LevelTests.Level<CardViewsService>();
        var dying = views.TryGet(State.Hand[0]);
        var spell = views.TryGet(State.Hand[1]);
        var trap = views.TryGet(State.Hand[2]);
        dying.DisappearAnimation();
        spell.SpellDisappearAnimation();
        trap.ShineAndVanish(0.5f, 2);
        // Clearing pools the views at once, in the middle of their disappearance.
        views.ClearAll();
        var reused = new List<CardView>();
        // Keeps creating views until all three pooled ones come back, and the cap of 50 stops the
        // loop if they never do.
        while (!new[] { dying, spell, trap }.All(reused.Contains) && reused.Count < 50)
            reused.Add(views.GetOrCreate(CardFactory.CreateInstance(State.PlayerCard.Definition)));
        var disappeared = 0;
        foreach (var view in reused) view.Disappeared += () => disappeared++;
        Engine.Run(4);
        Assert.All(new[] { dying, spell, trap }, v => Assert.True(v.gameObject.activeSelf));
        Assert.Equal(0, disappeared);
    }
}
