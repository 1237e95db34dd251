using System;
using System.IO;
using System.Linq;
using LostFaces;
using LostFaces.Domain;
using Newtonsoft.Json;
using R3;
using StandIn;
using Xunit;

namespace Tests.Domain
{
    public class DomainJobTests : DomainTest
    {
        [Fact]
        public void CataloguesLoadFromResourcesAndFindById()
        {
            Boot();
            Assert.Equal(CardType.Character, Cards.GetCardById("player").Type);
            Assert.Null(Cards.FindCardById("nope"));
            Assert.Equal(1, Cards.CreateCardInstance("ember_bolt").Cost);
            Assert.DoesNotContain(Cards.All, c => c.Id == "player" || c.School == CardSchool.Enemy);
            Assert.Contains(Cards.All, c => c.Id == "rufus");
            var level = Get<LevelCatalog>().GetLevelById("level_1");
            Assert.Equal("hollow_king", level.Enemy.Id);
            Assert.IsType<DamageBossWinCondition>(level.WinCondition);
            Assert.Equal("chapter_1", Get<ChapterCatalog>().GetChapterOf(level).Id);
            Assert.Same(Get<ChapterCatalog>().All[0], Get<ChapterCatalog>().GetById("chapter_1"));
        }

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
            Assert.Equal((0, State.Config.InitialMaxMana, State.CurrentLevel.InitialCorruption), (State.Mana, State.MaxMana, State.Corruption));
            Assert.Empty(State.Hand);
        }

        [Fact]
        public void MulliganKeepsAndReplacesThenCombatBegins()
        {
            Boot();
            Start("level_1", false, "ember_bolt", "purify", "flash_heal", "rufus", "time_stop", "glimpse");
            var began = 0;
            Exec.Commands<BeginCombatCommand>().Subscribe(_ => began++);
            Levels.BeginPlay();
            var offered = Mulligan.Offered.ToList();
            Assert.Equal(State.Config.HandSize, offered.Count);
            Assert.Empty(State.Hand);
            Exec.EnqueueCommand(new ResolveMulliganCommand(offered.Take(2).ToList(), offered.Skip(2).ToList()));
            Assert.Equal(State.Config.HandSize, State.Hand.Count);
            Assert.Equal(offered.Take(2), State.Hand.Take(2));
            Assert.DoesNotContain(offered[2], State.Hand);
            Assert.Equal(1, began);
        }

        [Fact]
        public void PlayCardsOnHexWithoutTargetWithTargetOnColumnAndPayCosts()
        {
            Boot();
            Start("level_1", false, "ember_bolt");
            Begin();
            Mana(10);
            var spent = 0;
            bool Paid(CardInstance card, Func<bool> play)
            {
                var cost = card.Cost;
                var boss = Boss.Health;
                var ok = play();
                spent += cost;
                Assert.Equal(State.MaxMana - spent, State.Mana);
                Assert.Contains(card, card.Definition.Type == CardType.Character ? State.Board : State.Graveyard);
                return ok && Boss.Health <= boss;
            }
            Assert.True(Paid(State.Hand[0], () => Levels.PlayCard(State.Hand[0])));
            Assert.True(Boss.State.DamagesTaken > 0);
            var rufus = Give("rufus");
            var tile = FreeAllyTile;
            Assert.True(Paid(rufus, () => Levels.PlayCard(rufus, tile)));
            Assert.Equal(tile, rufus.State.BoardHex);

            Do(new CardDamageCommand(Hero, 6));
            var heal = Give("flash_heal");
            Assert.True(Levels.RequiresTargetOnPlay(heal));
            Assert.Equal(new[] { Hero, rufus }, Levels.GetTargetingCandidates(heal).OrderBy(c => c != Hero));
            Assert.True(Paid(heal, () => Levels.PlayCardWithTarget(heal, Hero)));
            Assert.True(Hero.State.Damages < 6);

            var sweep = Give("rift_sweep");
            var damage = Boss.State.DamagesTaken;
            Assert.True(Levels.RequiresColumnTargetOnPlay(sweep));
            Assert.True(Paid(sweep, () => Levels.PlayCardWithColumn(sweep, Boss.State.BoardHex.Q)));
            Assert.True(Boss.State.DamagesTaken > damage);

            var pact = Give("blood_pact");
            Mana(-State.Mana);
            var refused = 0;
            Levels.OnNotEnoughMana.Subscribe(_ => refused++);
            var bolt = State.Hand.First(c => c.Definition.Id == "ember_bolt");
            Assert.False(Levels.PlayCard(bolt));
            Assert.Equal(1, refused);
            Assert.Contains(bolt, State.Hand);
            Assert.True(Levels.PlayCard(pact));
            Assert.Equal(0f, State.Corruption);
            Engine.Run(State.Config.ProjectileTravelSeconds + 0.1f);
            Assert.Equal(pact.Cost, State.Corruption);
            Assert.Contains(pact, State.Graveyard);
        }

        [Fact]
        public void CombatClockRegeneratesDrawsAttacksTicksCorruptionAndSummons()
        {
            Boot();
            Start("level_1", false, "ember_bolt");
            var seen = new System.Collections.Generic.Dictionary<string, float>();
            void Mark(string what) => seen.TryAdd(what, UnityEngine.Time.time);
            Exec.Commands<PlayerManaModifyCommand>().Subscribe(_ => Mark("mana"));
            Exec.Commands<CardDamageCommand>().Where(c => c.Target == Hero).Subscribe(_ => Mark("hit"));
            Exec.Commands<DrawCardsCommand>().Subscribe(_ => Mark("draw"));
            Exec.Commands<ModifyCorruptionCommand>().Subscribe(_ => Mark("corruption"));
            Exec.Commands<CardSummonCommand>().Subscribe(_ => Mark("summon"));
            Begin();
            var config = State.Config;
            var level = State.CurrentLevel;
            Engine.Run(level.SbireSummonIntervalSeconds + 0.1f);
            void At(string what, float when) => Assert.InRange(seen[what], when, when + 0.1f);
            At("mana", config.ManaRegenSpeed);
            At("hit", Boss.IntervalAbilities.First().Duration + config.ProjectileTravelSeconds);
            At("draw", level.HeroDrawIntervalSeconds);
            At("corruption", config.CorruptionTickIntervalSeconds + config.ProjectileTravelSeconds);
            At("summon", level.SbireSummonIntervalSeconds);
            Assert.Single(State.Board, c => c.Definition.Id == "shade");
            Assert.Equal(State.MaxMana, State.Mana);
        }

        [Fact]
        public void CardRulesRunTriggersReactionsAurasAndEnemyPassives()
        {
            Boot();
            Start("level_2", false, "ember_bolt");
            Begin();
            Assert.True(State.Corruption > State.CurrentLevel.InitialCorruption);
            Quiet();
            Mana(10);
            var warden = Give("grove_warden");
            var well = Give("mana_well");
            Assert.True(Levels.PlayCard(warden, FreeAllyTile));
            Assert.True(Levels.PlayCard(well, FreeAllyTile));
            Assert.Equal(State.Config.InitialMaxMana + ((MaxManaAura)well.Definition.Aura).Bonus, State.MaxMana);
            Do(new CardDamageCommand(Hero, 5));
            var hurt = Hero.Health;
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

        [Fact]
        public void DiscoverOffersDistinctCardsOfThePoolAndAddsThePick()
        {
            Boot();
            Start("level_1", false, "ember_bolt");
            Begin();
            Mana(5);
            OpenDiscoverCommand offer = null;
            Exec.Commands<OpenDiscoverCommand>().Subscribe(c => offer = c);
            var glimpse = Give("glimpse");
            Assert.True(Levels.PlayCard(glimpse));
            Assert.Equal(offer.Count, offer.Choices.Select(c => c.Definition).Distinct().Count());
            Assert.All(offer.Choices, c => Assert.True(c.Definition.School == CardSchool.Arcane && c.Definition.Id != "glimpse"));
            Do(new ResolveDiscoverCommand(offer.Choices[1], offer.Choices.Where((_, i) => i != 1).ToList(), glimpse, -1));
            Assert.Same(offer.Choices[1], State.Hand.Last());
            Assert.Equal(Math.Max(0, offer.Choices[1].Definition.BaseCost - 1), State.Hand.Last().Cost);
        }

        [Theory]
        [InlineData("level_1", "boss50", LevelResult.Victory, null)]
        [InlineData("level_2", "survive", LevelResult.Victory, null)]
        [InlineData("level_3", "clear", LevelResult.Victory, null)]
        [InlineData("level_4", "cleanse", LevelResult.Victory, null)]
        [InlineData("level_1", "hero", LevelResult.Defeat, LevelEndReason.HeroDied)]
        [InlineData("level_1", "boss", LevelResult.Defeat, LevelEndReason.EnemyDied)]
        [InlineData("level_1", "corrupt", LevelResult.Defeat, LevelEndReason.CorruptionMaxed)]
        public void LevelEndIsReportedOnceForEachReason(string level, string how, LevelResult result, LevelEndReason? reason)
        {
            Boot();
            Start(level, false, "ember_bolt");
            Begin();
            Engine.Run(0.2f);
            Assert.Empty(Ended);
            switch (how)
            {
                case "boss50": Do(new CardDamageCommand(Boss, ((DamageBossWinCondition)State.WinCondition).DamageRequired)); break;
                case "survive": Do(new ModifyRitualClockCommand(((SurviveDurationWinCondition)State.WinCondition).DurationSeconds)); break;
                case "clear": Do(State.Board.Where(c => c.IsEnemySide() && c != Boss).Select(c => (IGameCommand)new CardKillCommand(c)).ToArray()); break;
                case "cleanse": Do(new ModifyCorruptionCommand(((CleanseCorruptionWinCondition)State.WinCondition).Threshold - State.Corruption)); break;
                case "hero": Do(new CardDamageCommand(Hero, Hero.Health)); break;
                case "boss": Do(new CardDamageCommand(Boss, Boss.Health)); break;
                case "corrupt": Do(new ModifyCorruptionCommand(State.MaxCorruption)); break;
            }
            Do(new ResolveDeathsCommand());
            Engine.Run(2f);
            Do(new DrawCardsCommand(1));
            Assert.Equal(new[] { result }, Ended);
            Assert.False(State.IsInProgress);
            if (reason != null) Assert.Equal(reason, Levels.DefeatReason);
            Assert.Equal(result == LevelResult.Victory, Game.IsLevelCompleted(level));
        }

        [Fact]
        public void SavedLevelResumesFromJson()
        {
            var settings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };
            Boot();
            Start("level_3", false, "ember_bolt", "purify");
            Begin();
            Mana(1);
            Levels.PlayCard(State.Hand.First(c => c.Definition.Id == "ember_bolt"));
            Engine.Run(5.7f);
            var hand = State.Hand.Select(c => (c.Definition.Id, c.Cost)).ToList();
            var board = State.Board.Select(c => (c.Definition.Id, c.Health, c.State.BoardHex)).ToList();
            var before = (State.Mana, State.Corruption, State.Deck.Count, State.Graveyard.Count, Hero.Health, Boss.Health);
            Assert.True(Hero.Health < Hero.Definition.BaseHealth && Boss.Health < Boss.Definition.BaseHealth);
            var json = JsonConvert.SerializeObject(State, settings);

            Engine.Reset();
            Boot();
            JsonConvert.PopulateObject(json, State, settings);
            Levels.Resume();
            Assert.Equal(hand, State.Hand.Select(c => (c.Definition.Id, c.Cost)));
            Assert.Equal(board, State.Board.Select(c => (c.Definition.Id, c.Health, c.State.BoardHex)));
            Assert.Equal(before, (State.Mana, State.Corruption, State.Deck.Count, State.Graveyard.Count, Hero.Health, Boss.Health));
            Assert.Contains(Boss, State.Board);
            Assert.True(((ClearBroodWinConditionState)State.WinConditionState).Seen);
            Engine.Run(5f);
            Assert.Equal(before.Corruption + State.Config.CorruptionTickAmount, State.Corruption);
            Assert.Empty(Ended);
        }

        [Fact]
        public void ProgressionUnlocksChaptersAndLevelsInOrderAndFreeModeOpensAll()
        {
            Boot(("Chapters/chapter_2", """{"Id":"chapter_2","Order":2,"Levels":[],"IsLinear":true}"""));
            var progression = Get<ProgressionService>();
            var chapters = Get<ChapterCatalog>().All;
            var levels = Get<LevelCatalog>();
            bool Open(string id) => progression.IsLevelUnlocked(levels.GetLevelById(id));
            Assert.Equal(new[] { "chapter_1", "chapter_2" }, chapters.Select(c => c.Id));
            Assert.True(Open("tutorial"));
            Assert.False(Open("level_1"));
            Assert.False(progression.IsChapterUnlocked(chapters[1]));
            Game.RecordLevelResult("tutorial", LevelResult.Victory);
            Game.RecordLevelResult("level_1", LevelResult.Defeat);
            Assert.True(Open("level_1"));
            Assert.False(Open("level_2"));
            Game.RecordLevelResult("level_4", LevelResult.Victory);
            Assert.True(progression.IsChapterUnlocked(chapters[1]));
            Game.FreeMode = true;
            Assert.True(Open("level_2"));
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
            Assert.Equal("spectral_image", spectral.Definition.Id);
            var log = new StringWriter();
            var console = Console.Out;
            Console.SetOut(log);
            try { Assert.True(Levels.PlayCard(Give("rufus"), FreeAllyTile)); }
            finally { Console.SetOut(console); }
            Assert.Equal(("rufus", true, other.State.BaseCost, other.State.BaseHealth), (spectral.Definition.Id, spectral.State.IsSpectral, spectral.State.BaseCost, spectral.State.BaseHealth));
            var text = log.ToString();
            Assert.Contains("Command batch (", text);
            Assert.Contains("TransformDefinitionOnlyCommand", text);
            Assert.Matches(@"\d{3}: {3}RaiseCardReactiveTriggerCommand", text);
        }
    }
}
