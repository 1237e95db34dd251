/*
 * Base class for domain tests that play levels through the fully booted game. Boot runs the game
 * up to the menu, optionally over a copied Resources folder with extra json assets, then caches
 * the level services from the bootstrap container and records every level result into Ended. Start
 * sets the selected deck and starts a level until its goal popup shows, and Begin dismisses the
 * goal and the mulligan until the combat clock runs. The other helpers enqueue commands on the
 * executor. Tests call Boot, then Start and Begin, before using the cached fields, and Dispose
 * drops subscriptions and restores the shipped resources path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using LostFaces.Domain;
using LostFaces.Infrastructure;
using LostFaces.Presentation;
using Norvatia.DI.Extensions;
using R3;
using StandIn;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Domain
{
    [Collection("Engine")]
    public abstract class DomainTest : IDisposable
    {
        /// <summary>
        /// This is the Resources folder next to the test binaries, used as the resources path
        /// unless Boot is given extra assets.
        /// </summary>
        private static readonly string Shipped = Path.Combine(AppContext.BaseDirectory, "Resources");
        /// <summary>
        /// Holds the Ended subscription so Dispose ends it.
        /// </summary>
        private readonly CompositeDisposable _subs = new();
        protected LevelState State;
        protected LevelService Levels;
        protected CommandExecutor Exec;
        protected CardService Cards;
        protected CombatTickService Tick;
        protected GameState Game;
        /// <summary>
        /// Every level end, in order, filled by the subscription made in Boot.
        /// </summary>
        protected readonly List<LevelResult> Ended = new();

        protected DomainTest()
        {
            Engine.ResourcesPath = Shipped;
        }

        public void Dispose()
        {
            _subs.Dispose();
            // Restores the path that Boot may have moved to the copied folder, so the next test
            // loads the shipped assets.
            Engine.ResourcesPath = Shipped;
        }

        /// <summary>
        /// The installer is looked up on every call, so this works only after Boot.
        /// </summary>
        protected T Get<T>() where T : class => Object.FindFirstObjectByType<BootstrapInstaller>().DependencyContainer.Get<T>();
        protected CardInstance Hero => State.PlayerCard;
        protected CardInstance Boss => State.EnemyCard;

        /// <summary>The host's scenes with "App" loaded, up to the menu; extra assets (path, json) are written over a copy of Resources/.</summary>
        protected void Boot(params (string path, string json)[] extra)
        {
            LevelTests.Boot(() =>
            {
                // With no extras, the shipped folder is used as is and nothing is copied.
                if (extra.Length == 0) return;
                var dir = Path.Combine(Engine.PersistentDataPath, "Resources");
                // Copies every file under Shipped and keeps its relative path, so
                // Shipped/Cards/a.json lands in Resources/Cards/a.json under the persistent data
                // path.
                foreach (var f in Directory.GetFiles(Shipped, "*", SearchOption.AllDirectories))
                {
                    var to = Path.Combine(dir, Path.GetRelativePath(Shipped, f));
                    Directory.CreateDirectory(Path.GetDirectoryName(to));
                    File.Copy(f, to);
                }
                foreach (var (path, json) in extra)
                    File.WriteAllText(Path.Combine(dir, path + ".json"), json);
                Engine.ResourcesPath = dir;
            });
            State = Get<LevelState>();
            Levels = Get<LevelService>();
            Exec = Get<CommandExecutor>();
            Cards = Get<CardService>();
            Tick = Get<CombatTickService>();
            Game = Get<GameState>();
            // AddTo ties the subscription to _subs, so it ends with the test.
            Levels.OnLevelEnded.Subscribe(Ended.Add).AddTo(_subs);
        }

        /// <summary>The level started with this deck through GameTransitions, as the deck-select popup starts it; its goal shown.</summary>
        protected void Start(string levelId, bool tutorial, params string[] deck)
        {
            // The selected deck's ids are replaced in place with the given cards before the level
            // starts.
            var ids = Get<PlayerDeckRepository>().Selected.CardIds;
            ids.Clear();
            ids.AddRange(deck);
            // Forget starts the transition without awaiting it, and the wait below drives frames
            // until the OK button appears.
            Get<GameTransitions>().StartLevelAsync(Get<LevelCatalog>().GetLevelById(levelId), tutorial).Forget();
            Assert.True(Engine.RunUntil(() => Program.Screen().Contains("button rightButton OK")));
        }

        /// <summary>The goal acknowledged and the mulligan confirmed, every offered card replaced; the combat clock runs.</summary>
        protected void Begin()
        {
            Program.Run("click OK");
            Assert.True(Engine.RunUntil(() => Object.FindFirstObjectByType<MulliganPopupView>().IsOpen));
            Program.Run("click confirmButton");
            // CombatElapsedSeconds above zero shows the combat clock has started.
            Assert.True(Engine.RunUntil(() => State.CombatElapsedSeconds > 0));
        }

        protected CardInstance Give(string id)
        {
            var card = Cards.CreateCardInstance(id);
            // An enqueued command moves the card to the hand, so it is there only once the
            // executor runs that command.
            Exec.EnqueueCommand(new CardMoveCommand(card, Zone.Hand));
            return card;
        }

        protected void Do(params IGameCommand[] commands)
        {
            foreach (var c in commands) Exec.EnqueueCommand(c);
        }

        protected void Mana(int amount) => Do(new PlayerManaModifyCommand(amount));

        /// <summary>The tutorial's suspensions: no enemy clock, mana regeneration or ally intervals.</summary>
        protected void Quiet() => Do(new SetEnemyClockSuspendedCommand(true), new SetManaRegenSuspendedCommand(true), new SetAllyIntervalsSuspendedCommand(true));

        /// <summary>
        /// Takes the first placement LegalPlacements returns for false; First throws if there is
        /// none.
        /// </summary>
        protected Hex FreeAllyTile => Get<BoardService>().LegalPlacements(false).First();

        /// <summary>
        /// Single quotes become double quotes, so Card("a", "'Cost':1") gives ("Cards/a",
        /// {"Id":"a","DisplayName":"a","Cost":1}); the body cannot carry a literal single quote.
        /// </summary>
        protected static (string, string) Card(string id, string body) =>
            ("Cards/" + id, $"{{'Id':'{id}','DisplayName':'{id}',{body}}}".Replace('\'', '"'));
    }
}
