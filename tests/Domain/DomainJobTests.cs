/*
 * End-to-end domain checks on levels, built on the shared DomainTest helpers. Each test boots,
 * starts a level with a given deck, and then drives it in two ways: playing cards through Levels,
 * or pushing commands with Do and advancing time with Engine.Run. Results are read back from the
 * level state through State, Hero and Boss. The tests cover the opening layout and card rules such
 * as triggers, reactions, auras and enemy passives. They also cover the single report of a level's
 * end for each way it can finish, and spectral cards together with the debug log of command
 * batches.
 */
using System;
using System.IO;
using System.Linq;
using LostFaces;
using LostFaces.Domain;
using StandIn;
using Xunit;

namespace Tests.Domain
{
    public class DomainJobTests : DomainTest
    {
        [Fact]
        public void StartPlacesHeroEnemyAndStartingMinions()
        {
            Boot();
            Start("level_2", false, "ember_bolt");
            Assert.Equal(State.AllyGrid.BottomCenter, Hero.State.BoardHex);
            Assert.Equal(State.EnemyGrid.CenterSeed, Boss.State.BoardHex);
            var shade = Assert.Single(State.Board, c => c.Definition.Id == "shade");
            Assert.True(State.EnemyGrid.Contains(shade.State.BoardHex));
            Assert.NotEqual(Boss.State.BoardHex, shade.State.BoardHex);
            Assert.True(State.IsInProgress);
            // Mana starts at zero, the cap is the config's initial maximum, and corruption begins
            // at the level's own starting value; all three are compared as one tuple, so a failure
            // shows every field at once.
            Assert.Equal((0, State.Config.InitialMaxMana, State.CurrentLevel.InitialCorruption), (State.Mana, State.MaxMana, State.Corruption));
            Assert.Empty(State.Hand);
        }

        [Fact]
        public void CardRulesRunTriggersReactionsAurasAndEnemyPassives()
        {
            Boot();
            Start("level_2", false, "ember_bolt");
            Begin();
            // Beginning combat has already raised corruption above the level's starting value,
            // before any card is played.
            Assert.True(State.Corruption > State.CurrentLevel.InitialCorruption);
            Quiet();
            Mana(10);
            var warden = Give("grove_warden");
            var well = Give("mana_well");
            Assert.True(Levels.PlayCard(warden, FreeAllyTile));
            Assert.True(Levels.PlayCard(well, FreeAllyTile));
            // The well's aura lifts the cap by its Bonus on top of the config's initial maximum;
            // the cast requires that card's aura to be a MaxManaAura.
            Assert.Equal(State.Config.InitialMaxMana + ((MaxManaAura)well.Definition.Aura).Bonus, State.MaxMana);
            Do(new CardDamageCommand(Hero, 5));
            var hurt = Hero.Health;
            // The hero was hurt by 5 just before, so the heal from the first hand card can show up
            // as health above the hurt value.
            Levels.PlayCard(State.Hand[0]);
            Assert.True(Hero.Health > hurt);
            var summon = new CardSummonCommand(Cards.GetCardById("crawler"), new[] { 0 });
            Do(summon);
            var crawler = summon.Summoned[0];
            Do(new CardKillCommand(crawler), new ResolveDeathsCommand());
            Assert.Contains(crawler, State.Graveyard);
            var corruption = State.Corruption;
            Engine.Run(0.6f);
            Assert.True(State.Corruption < corruption);
        }

        [Theory]
        [InlineData("level_2", "survive", LevelResult.Victory, null)]
        [InlineData("level_3", "clear", LevelResult.Victory, null)]
        [InlineData("level_4", "cleanse", LevelResult.Victory, null)]
        [InlineData("level_1", "boss", LevelResult.Victory, LevelEndReason.EnemyDied)]
        [InlineData("level_1", "corrupt", LevelResult.Defeat, LevelEndReason.CorruptionMaxed)]
        public void LevelEndIsReportedOnceForEachReason(string level, string how, LevelResult result, LevelEndReason? reason)
        {
            Boot();
            Start(level, false, "ember_bolt");
            Begin();
            // A short run first shows that nothing ends on its own before the chosen finish is
            // forced.
            Engine.Run(0.2f);
            Assert.Empty(Ended);
            // Each case forces one finish. Survive pushes the ritual clock by the survive
            // duration, and clear kills every enemy-side card except the boss. Cleanse moves
            // corruption by exactly the gap to the threshold, so a threshold of 20 at corruption
            // 35 gives -15. Boss deals the boss its full health, and corrupt adds the maximum
            // corruption.
            switch (how)
            {
                case "survive": Do(new ModifyRitualClockCommand(((SurviveDurationWinCondition)State.WinCondition).DurationSeconds)); break;
                case "clear": Do(State.Board.Where(c => c.IsEnemySide() && c != Boss).Select(c => (IGameCommand)new CardKillCommand(c)).ToArray()); break;
                case "cleanse": Do(new ModifyCorruptionCommand(((CleanseCorruptionWinCondition)State.WinCondition).Threshold - State.Corruption)); break;
                case "boss": Do(new CardDamageCommand(Boss, Boss.Health)); break;
                case "corrupt": Do(new ModifyCorruptionCommand(State.MaxCorruption)); break;
            }
            Do(new ResolveDeathsCommand());
            Engine.Run(2f);
            // A command issued after the end must not raise a second report: Ended has to hold
            // exactly one result.
            Do(new DrawCardsCommand(1));
            Assert.Equal(new[] { result }, Ended);
            Assert.False(State.IsInProgress);
            // Only the boss and corruption rows carry a reason; a null reason skips this
            // comparison.
            if (reason != null) Assert.Equal(reason, Levels.DefeatReason);
            // A level counts as completed in the game's progress only after a victory.
            Assert.Equal(result == LevelResult.Victory, Game.IsLevelCompleted(level));
        }

        [Fact]
        public void SpectralCardsMimicTheLastCharacterAndDebugBuildsLogBatches()
        {
            Boot();
            Get<BuildConfig>().IsDebug = true;
            Start("level_1", false, "ember_bolt");
            Begin();
            Quiet();
            Mana(10);
            var spectral = Give("spectral_image");
            var other = Give("spectral_image");
            Assert.True(Levels.PlayCard(other, FreeAllyTile));
            // While no character has been played after it, the card left in hand keeps its own id.
            Assert.Equal("spectral_image", spectral.Definition.Id);
            var log = new StringWriter();
            var console = Console.Out;
            // Console output is captured only around this one play and is restored in finally, so
            // a throwing play can't leave the writer swapped.
            Console.SetOut(log);
            try { Assert.True(Levels.PlayCard(Give("rufus"), FreeAllyTile)); }
            finally { Console.SetOut(console); }
            // Playing rufus turns the spectral card still in hand into rufus and flags it
            // spectral. Its base cost and health stay equal to those of the spectral image played
            // earlier.
            Assert.Equal(("rufus", true, other.State.BaseCost, other.State.BaseHealth), (spectral.Definition.Id, spectral.State.IsSpectral, spectral.State.BaseCost, spectral.State.BaseHealth));
            var text = log.ToString();
            Assert.Contains("Command batch (", text);
            Assert.Contains("TransformDefinitionOnlyCommand", text);
            // The pattern expects a three-digit index, a colon and three spaces before the command
            // name in the batch log.
            Assert.Matches(@"\d{3}: {3}RaiseCardReactiveTriggerCommand", text);
        }
    }
}
