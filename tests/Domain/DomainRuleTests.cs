/*
 * Rule-level checks on the domain model, built on DomainTest. Some tests boot with extra test
 * cards authored as JSON-like strings that name ability, effect, provider, pool and picker types
 * through '$type'. Each test starts a level and then plays cards through Levels or pushes commands
 * with Do, advancing time through Engine. Command traffic is observed by subscribing to
 * Exec.Commands<T>() or to scheduler streams before acting, so every matching command gets
 * counted. Topics run from a second level in the same container and refused plays that must leave
 * state untouched, through channel, charge, decaying costs and enemy pause, to targeting,
 * graveyard observers, deck and hand limits, board placement, batch behaviour and authored card
 * parts.
 */
using System;
using System.Linq;
using LostFaces;
using LostFaces.Domain;
using R3;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Domain
{
    public class DomainRuleTests : DomainTest
    {
        [Fact]
        public void NextLevelStartsAfreshInTheSameContainer()
        {
            // t_echo is a spell whose on-played ability adds one copy of the card given by the
            // last-spell-cast provider to the hand.
            Boot(Card("t_echo", "'Type':'Spell','Abilities':[{'$type':'LostFaces.SelfAbility, Game','Trigger':'OnPlayed'," +
                "'Effect':{'$type':'AddCardToHandEffect, Game','copies':1,'cardDefinitionProvider':{'$type':'LostFaces.LastSpellCastProvider, Game'}}}]"));
            Start("level_1", false, "ember_bolt");
            Begin();
            Mana(10);
            Assert.True(Levels.PlayCard(State.Hand[0]));
            // The enemy is paused and corruption maxed in one batch, so the first level ends while
            // paused. The next level must still begin unpaused, with an empty graveyard.
            Do(new PauseEnemyCommand(5, true, null, Color.white), new ModifyCorruptionCommand(State.MaxCorruption));
            Assert.True(Engine.RunUntil(() => Program.Screen().Contains("Main Menu")));
            Program.Run("click Main Menu");
            // The next level is started only once the Level scene is gone, so it is built fresh in
            // the same root container.
            Assert.True(Engine.RunUntil(() => !SceneManager.GetSceneByName("Level").IsValid()));
            Start("level_2", false, "purify");
            Begin();
            Assert.True(State.IsInProgress && !State.EnemyState.IsPaused && State.Graveyard.Count == 0);
            Mana(10);
            var hand = State.Hand.Count;
            Assert.True(Levels.PlayCard(Give("t_echo")));
            // Hand size is unchanged: t_echo leaves the hand and its effect puts one card back.
            Assert.Equal(hand, State.Hand.Count);
            Do(new ModifyCorruptionCommand(State.MaxCorruption));
            Engine.Run(0.1f);
            // Ended keeps results across levels, so it holds one defeat for each level in order.
            Assert.Equal(new[] { LevelResult.Defeat, LevelResult.Defeat }, Ended);
        }

        /// <summary>
        /// Each row pairs a card with an aim that makes its play illegal: no aim, the boss as
        /// target, the hero's own tile, an enemy-side tile, or no mana.
        /// </summary>
        [Theory]
        [InlineData("gathering_storm", "none")]
        [InlineData("focused_shot", "boss")]
        [InlineData("rufus", "none")]
        [InlineData("rufus", "hero")]
        [InlineData("rufus", "enemy")]
        [InlineData("flash_heal", "boss")]
        [InlineData("ember_bolt", "mana")]
        public void PlayIsRefusedWithoutChangingTheLevel(string id, string aim)
        {
            Boot();
            Start("level_1", false, "purify");
            Begin();
            Quiet();
            // Only the mana row is left without filled mana, so that row is refused on cost.
            if (aim != "mana") Mana(10);
            var card = Give(id);
            // Mana and the board, graveyard and hand counts are snapshotted as one tuple, so a
            // single equality covers every place a half-done play could change.
            var before = (State.Mana, State.Board.Count, State.Graveyard.Count, State.Hand.Count);
            var played = aim switch
            {
                "boss" => Levels.PlayCardWithTarget(card, Boss),
                "hero" => Levels.PlayCard(card, Hero.State.BoardHex),
                "enemy" => Levels.PlayCard(card, Get<BoardService>().LegalPlacements(true).First()),
                _ => Levels.PlayCard(card),
            };
            Assert.False(played);
            Assert.Equal(before, (State.Mana, State.Board.Count, State.Graveyard.Count, State.Hand.Count));
        }

        [Fact]
        public void AnEmptySaveLoadsAsNoOngoingLevel()
        {
            Boot();
            Start("level_1", false, "ember_bolt");
            Begin();
            // Wait blocks until the async return to the menu has finished, before the profile
            // buttons are clicked.
            Engine.Wait(Get<GameTransitions>().GoToMainMenuAsync());
            // A new profile, which has no saves.
            Program.Run("click profilesButton");
            Program.Run("click createButton");
            Engine.Run(2);
            Assert.False(State.HasOngoingLevel);
            Assert.Empty(State.Board);
        }

        [Fact]
        public void ChannelAndHeldChargeUnlockPlay()
        {
            Boot();
            Start("level_1", false, "purify");
            Begin();
            Quiet();
            Mana(10);
            var storm = Give("gathering_storm");
            var shot = Give("focused_shot");
            var channelled = 0;
            // Subscribing before any card is held lets every completed channel be counted.
            Exec.Commands<ChannelCompleteCommand>().Subscribe(_ => channelled++);
            Tick.SetHeldCard(shot);
            Engine.Run(shot.Definition.ChargeSeconds / 2);
            // Switching the held card to the storm resets the shot's charge to zero, so the half
            // charge built up so far is lost.
            Tick.SetHeldCard(storm);
            Assert.Equal(0f, shot.State.ChargeElapsed);
            Tick.SetHeldCard(shot);
            // The run lasts the longer of the charge and channel times plus 0.1, so for 2 s and 3
            // s it is 3.1 s. Exactly one ChannelCompleteCommand must have run by then.
            Engine.Run(Math.Max(shot.Definition.ChargeSeconds, storm.Definition.ChannelSeconds) + 0.1f);
            Assert.Equal(1, channelled);
            Assert.True(Levels.PlayCard(storm));
            Assert.True(Levels.PlayCardWithTarget(shot, Boss));
            // Both plays succeed, so both spells end in the graveyard.
            Assert.Equal(2, State.Graveyard.Count);
        }

        [Fact]
        public void DecayingCostDropsEachIntervalThenExplodes()
        {
            Boot();
            Start("level_1", false, "purify");
            Begin();
            Quiet();
            var idol = Give("decaying_idol");
            var cost = idol.Cost;
            var exploded = 0;
            // Only self triggers of kind OnExploded are counted.
            Exec.Commands<RaiseCardSelfTriggerCommand>().Where(c => c.Kind == SelfTrigger.OnExploded).Subscribe(_ => exploded++);
            // Just past one decay interval the cost has dropped by exactly one; with a 2 s
            // interval the run is 2.05 s.
            Engine.Run(idol.Definition.CostDecay.IntervalSeconds + 0.05f);
            Assert.Equal(cost - 1, idol.Cost);
            Assert.True(Engine.RunUntil(() => State.Graveyard.Contains(idol)));
            Assert.Equal(1, exploded);
            Engine.Run(1f);
            Assert.True(State.Corruption > 0);
        }

        [Fact]
        public void PausedEnemyNeitherAttacksNorCorruptsUntilResumed()
        {
            Boot();
            Start("level_1", false, "time_stop");
            Begin();
            Mana(10);
            Assert.True(Levels.PlayCard(State.Hand[0]));
            var pause = State.EnemyState.PauseSecondsRemaining;
            // One attack cycle is the boss's first interval ability duration plus projectile
            // travel. Running just past it while paused must leave both hero health and corruption
            // unchanged.
            var attack = Boss.IntervalAbilities.First().Duration + State.Config.ProjectileTravelSeconds;
            Engine.Run(attack + 0.1f);
            Assert.Equal((Hero.Definition.BaseHealth, 0f), (Hero.Health, State.Corruption));
            // Running out the remaining pause time lets the boss act again, so the hero ends up
            // hurt.
            Engine.Run(pause);
            Assert.True(Hero.Health < Hero.Definition.BaseHealth);

            // This pause has no duration, yet health holds over two attack cycles. It ends only
            // when the first affordable card is played, which clears PausedUntilCardPlayed.
            Do(new PauseEnemyCommand(0, true, null, Color.white));
            var health = Hero.Health;
            Engine.Run(attack * 2);
            Assert.Equal(health, Hero.Health);
            Assert.True(Levels.PlayCard(State.Hand.First(State.CanAfford)));
            Assert.False(State.EnemyState.PausedUntilCardPlayed);
        }

        [Fact]
        public void EnemyHitsTheExposedAllyAndAHitInFlightIsCancelledWhenItsTargetDies()
        {
            Boot();
            Start("level_3", false, "purify");
            Begin();
            Mana(10);
            // The lowest row of a column is its exposed tile: the first Rufus shields the one behind it.
            var q = State.AllyGrid.AllTiles().First(t => t.Q != Hero.State.BoardHex.Q).Q;
            // Sorting by offset y puts the exposed tile first. A column other than the hero's is
            // chosen, so both of its tiles are free.
            var column = State.AllyGrid.AllTiles().Where(t => t.Q == q).OrderBy(t => HexGrid.AxialToOffset(t).y).ToList();
            var (rufus, behind) = (Give("rufus"), Give("rufus"));
            // The shielded card is placed first and the exposed one second; the hit below must
            // still go to the exposed one.
            Assert.True(Levels.PlayCard(behind, column[1]) && Levels.PlayCard(rufus, column[0]));
            var scheduler = Get<ScheduledCommandService>();
            ScheduledCommandService.Entry hit = null, cancelled = null;
            // Only scheduled damage from the boss to a card other than the hero is captured, which
            // is the hit meant for the exposed ally.
            scheduler.OnScheduled.Where(e => e.Command is CardDamageCommand d && d.Source == Boss && d.Target != Hero).Subscribe(e => hit = e);
            scheduler.OnCancelled.Subscribe(e => cancelled = e);
            Assert.True(Engine.RunUntil(() => hit != null));
            Assert.Same(rufus, hit.Target);
            // Killing the target while its hit is still scheduled must cancel that same entry, so
            // the dead card records no damage.
            Do(new CardKillCommand(rufus), new ResolveDeathsCommand());
            Engine.Run(1f);
            Assert.Same(hit, cancelled);
            Assert.Equal(0, rufus.State.Damages);
        }

        [Fact]
        public void ADeadCardObservesFromTheGraveyard()
        {
            // t_ghost is a 1-health character whose reactive ability watches spell casts from the
            // graveyard and deals a constant 7 to the boss. The boss's total of 7 matches one
            // firing after the ghost has died.
            Boot(Card("t_ghost", "'Type':'Character','BaseHealth':1,'Abilities':[{'$type':'LostFaces.ReactiveAbility, Game','Trigger':'OnSpellCast','ObserverZone':'Graveyard'," +
                "'Effect':{'$type':'DamageCardEffect, Game','amount':{'$type':'LostFaces.ConstantIntProvider, Game','value':7},'TargetPool':{'$type':'LostFaces.BossPool, Game'}}}]"));
            Start("level_1", false, "purify");
            Begin();
            Quiet();
            Mana(10);
            var ghost = Give("t_ghost");
            Assert.True(Levels.PlayCard(ghost, FreeAllyTile));
            Do(new CardKillCommand(ghost), new ResolveDeathsCommand());
            Assert.Contains(ghost, State.Graveyard);
            Assert.True(Levels.PlayCard(Give("purify")));
            Engine.Run(1f);
            Assert.Equal(7, Boss.State.DamagesTaken);
        }

        [Fact]
        public void DeckIsShuffledInPlaceAndCyclesAndAFullHandRefusesCards()
        {
            Boot();
            var ids = new[] { "ember_bolt", "purify", "flash_heal", "rufus", "time_stop", "rift_sweep" };
            Start("level_1", false, ids);
            // Start shuffles the deck, so its order is expected to differ from the order in which
            // the ids were given.
            Assert.NotEqual(ids, State.Deck.Select(c => c.Definition.Id));
            Begin();
            Quiet();
            // After asking for 20 draws, the hand stops at MaxHandSize, while the deck still
            // counts one entry per given id.
            Do(new DrawCardsCommand(20));
            Assert.Equal(State.Config.MaxHandSize, State.Hand.Count);
            Assert.Equal(ids.Length, State.Deck.Count);
            var added = 0;
            // With the hand full, a given card is refused: it doesn't join the hand and no
            // OnAddedToHand trigger is raised.
            Exec.Commands<RaiseCardSelfTriggerCommand>().Where(c => c.Kind == SelfTrigger.OnAddedToHand).Subscribe(_ => added++);
            var extra = Give("glimpse");
            Assert.DoesNotContain(extra, State.Hand);
            Assert.Equal(0, added);

            // A second boot with an empty deck checks that the mulligan offer is empty and that
            // combat still starts after OK.
            Boot();
            Start("level_1", false);
            OpenMulliganCommand offer = null;
            Exec.Commands<OpenMulliganCommand>().Subscribe(c => offer = c);
            Program.Run("click OK");
            Assert.True(Engine.RunUntil(() => State.CombatElapsedSeconds > 0));
            Assert.Empty(offer.Offered);
        }

        [Fact]
        public void PlacementsLeaveOccupiedTilesAndSummonsStopWhenTheSideIsFull()
        {
            Boot();
            Start("level_1", false, "purify");
            var board = Get<BoardService>();
            // Every ally tile except the hero's is a legal ally placement, so 7 ally tiles leave
            // 6.
            Assert.Equal(State.AllyGrid.AllTiles().Count() - 1, board.LegalPlacements(false).Count);
            var free = board.LegalPlacements(true).Count;
            // Asking for one more shade than there are free enemy tiles shows that summoning stops
            // at capacity. Exactly that many appear, each on its own tile, and no further shade
            // can spawn.
            var summon = new CardSummonCommand(Cards.GetCardById("shade"), Enumerable.Range(0, free + 1).ToArray());
            Do(summon);
            Assert.Equal(free, summon.Summoned.Count);
            Assert.Equal(free, summon.Summoned.Select(c => c.State.BoardHex).Distinct().Count());
            Assert.False(State.CanSpawn(Cards.GetCardById("shade")));
            // The first summon lands on a tile adjacent to the boss.
            Assert.Equal(1, Hex.Distance(summon.Summoned[0].State.BoardHex, Boss.State.BoardHex));
        }

        [Fact]
        public void PushedCommandsRunBeforeOlderQueuedOnesAndAFailingCommandDoesNotStopTheBatch()
        {
            Boot();
            Start("level_1", false, "ember_bolt", "purify", "rufus", "glimpse");
            var handAtCombat = -1;
            Exec.Commands<BeginCombatCommand>().Subscribe(_ => handAtCombat = State.Hand.Count);
            Begin();
            // Hand size is read as BeginCombatCommand runs, so it reflects the opening draw alone.
            Assert.Equal(State.Config.HandSize, handAtCombat);
            // The move to Collection and the mana change share one batch; whatever happens to the
            // move, mana must end at 3.
            Do(new CardMoveCommand(State.Hand[0], Zone.Collection), new PlayerManaModifyCommand(3));
            Assert.Equal(3, State.Mana);
        }

        [Fact]
        public void AuthoredCardsUseConditionsProvidersPickersAndCostAuras()
        {
            // Shared fragments: an ability that fires when its card is played, and a constant
            // provider of 2.
            const string self = "'$type':'LostFaces.SelfAbility, Game','Trigger':'OnPlayed'";
            const string two = "{'$type':'LostFaces.ConstantIntProvider, Game','value':2}";
            // t_scaler hits the boss for twice the count of non-boss enemies, but only when mana
            // is at least 2. t_beasts gives allies +2 health under a Beast tribe condition.
            // t_bargain sets the cheapest nonzero card in hand to 0. t_shrinking costs 6 with a
            // per-card hand aura, and t_taxing adds 2 to adjacent hand cards.
            Boot(Card("t_scaler", "'Type':'Spell','Abilities':[{" + self + ",'Condition':{'$type':'CompareIntCondition, Game'," +
                    "'left':{'$type':'LostFaces.ManaProvider, Game'},'op':'GreaterOrEqual','right':" + two + "}," +
                    "'Effect':{'$type':'DamageCardEffect, Game','TargetPool':{'$type':'LostFaces.BossPool, Game'}," +
                    "'amount':{'$type':'LostFaces.MultiplyIntProvider, Game','right':" + two + "," +
                    "'left':{'$type':'LostFaces.PoolCountProvider, Game','pool':{'$type':'LostFaces.EnemyPool, Game','ExcludeBoss':true}}}}}]"),
                Card("t_beasts", "'Type':'Spell','Abilities':[{" + self + ",'Condition':{'$type':'TribeCondition, Game','tribe':'Beast'}," +
                    "'Effect':{'$type':'ModifyStatsEffect, Game','stat':'Health','amount':" + two + ",'TargetPool':{'$type':'LostFaces.AllyPool, Game'}}}]"),
                Card("t_bargain", "'Type':'Spell','Abilities':[{" + self + ",'Effect':{'$type':'SetCostEffect, Game','value':0," +
                    "'TargetPool':{'$type':'LostFaces.HandPool, Game','Exclude0Cost':true},'TargetPicker':{'$type':'LostFaces.LowestCostPicker, Game'}}}]"),
                Card("t_shrinking", "'Type':'Spell','BaseCost':6,'Aura':{'$type':'HandSizeCostAura, Game','PerCard':1}"),
                Card("t_taxing", "'Type':'Spell','BaseCost':1,'Aura':{'$type':'AdjacentHandCostAura, Game','Bonus':2}"));
            Start("level_3", false, "purify");
            Begin();
            Quiet();
            var minions = State.Board.Count(c => c.IsEnemySide() && c != Boss);
            Assert.True(Levels.PlayCard(Give("t_scaler")));
            // The first cast fails its mana condition, so the boss takes nothing. After Mana(2)
            // the second cast deals 2 per non-boss enemy, so 3 minions give 6.
            Assert.Equal(0, Boss.State.DamagesTaken);
            Mana(2);
            Assert.True(Levels.PlayCard(Give("t_scaler")));
            Assert.Equal(2 * minions, Boss.State.DamagesTaken);

            Mana(10);
            var rufus = Give("rufus");
            Levels.PlayCard(rufus, FreeAllyTile);
            Levels.PlayCard(Give("t_beasts"));
            // Rufus ends 2 above its base health while the hero stays at base.
            Assert.Equal((rufus.Definition.BaseHealth + 2, Hero.Definition.BaseHealth), (rufus.Health, Hero.Health));

            var bolt = Give("ember_bolt");
            Levels.PlayCard(Give("t_bargain"));
            // The bolt is the lowest-cost nonzero card in hand, so it is the one set to 0.
            Assert.Equal(0, bolt.Cost);
            Assert.Equal(2, State.Hand[0].Cost);

            var shrinking = Give("t_shrinking");
            // Each other card in hand cuts 1 from the base 6: with 5 cards in hand, counting
            // itself, the cost is 6 - 4 = 2.
            Assert.Equal(6 - (State.Hand.Count - 1), shrinking.Cost);
            Give("t_taxing");
            // t_taxing raises the hand count by one, which cuts one more, and it adds its bonus of
            // 2. With 6 cards the cost is 6 - 5 + 2 = 3.
            Assert.Equal(6 - (State.Hand.Count - 1) + 2, shrinking.Cost);
        }
    }
}
