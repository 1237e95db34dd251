using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LostFaces;
using LostFaces.Domain;
using Norvatia.DI.Extensions;
using Norvatia.DI.Installers;
using R3;
using StandIn;
using UnityEngine;
using Xunit;

namespace Tests.Domain
{
    // The domain services as BootstrapInstaller joins them: DomainInstaller, and the BuildConfig that AppInstaller binds.
    public sealed class DomainRoot : Installer
    {
        protected override void Install()
        {
            SubInstall(new DomainInstaller());
            Bind<BuildConfig>().FromResources("BuildConfig");
        }
    }

    [Collection("Engine")]
    public abstract class DomainTest : IDisposable
    {
        private static readonly string Shipped = Path.Combine(AppContext.BaseDirectory, "Resources");
        private readonly CompositeDisposable _subs = new();
        private bool _combat;
        protected DomainRoot Root;
        protected LevelState State;
        protected LevelService Levels;
        protected CommandExecutor Exec;
        protected CardService Cards;
        protected CombatTickService Tick;
        protected GameState Game;
        protected OpenMulliganCommand Mulligan;
        protected readonly List<LevelResult> Ended = new();

        protected DomainTest()
        {
            Engine.ResourcesPath = Shipped;
            Engine.Reset();
        }

        public void Dispose()
        {
            _subs.Dispose();
            Engine.ResourcesPath = Shipped;
        }

        protected T Get<T>() where T : class => Root.DependencyContainer.Get<T>();
        protected CardInstance Hero => State.PlayerCard;
        protected CardInstance Boss => State.EnemyCard;

        /// <summary>Builds the container; extra assets (path, json) are written over a copy of Resources/.</summary>
        protected void Boot(params (string path, string json)[] extra)
        {
            if (extra.Length > 0)
            {
                var dir = Path.Combine(Engine.PersistentDataPath, "Resources");
                foreach (var f in Directory.GetFiles(Shipped, "*", SearchOption.AllDirectories))
                {
                    var to = Path.Combine(dir, Path.GetRelativePath(Shipped, f));
                    Directory.CreateDirectory(Path.GetDirectoryName(to));
                    File.Copy(f, to);
                }
                foreach (var (path, json) in extra)
                    File.WriteAllText(Path.Combine(dir, path + ".json"), json);
                Engine.ResourcesPath = dir;
            }
            Root = new DomainRoot();
            Engine.Wait(Root.InitializeAsync());
            State = Get<LevelState>();
            Levels = Get<LevelService>();
            Exec = Get<CommandExecutor>();
            Cards = Get<CardService>();
            Tick = Get<CombatTickService>();
            Game = Get<GameState>();
            // As GameFlowService.OnLevelEnded does.
            Levels.OnLevelEnded.Subscribe(r =>
            {
                Ended.Add(r);
                State.MarkEnded();
                Game.RecordLevelResult(State.LevelId, r);
            }).AddTo(_subs);
            Exec.Commands<OpenMulliganCommand>().Subscribe(m => Mulligan = m).AddTo(_subs);
            // As CombatClockService does, every frame from BeginCombatCommand on.
            Exec.Commands<BeginCombatCommand>().Subscribe(_ => _combat = true).AddTo(_subs);
            Observable.EveryUpdate().Subscribe(_ =>
            {
                if (!_combat || !State.IsInProgress) return;
                var dt = Time.deltaTime;
                Tick.TickMana(dt);
                Tick.TickCardTimers(dt);
                Tick.TickScheduled(dt);
                Tick.TickCorruption(dt);
            }).AddTo(_subs);
        }

        /// <summary>As GameFlowService.PrepareLevel then StartLevel: the tutorial keeps the deck's order.</summary>
        protected void Start(string levelId, bool tutorial, params string[] deck)
        {
            var level = Get<LevelCatalog>().GetLevelById(levelId);
            State.Reset(level, deck.Select(id => CardFactory.CreateInstance(Cards.GetCardById(id))), !tutorial, tutorial);
            Levels.Start();
        }

        /// <summary>BeginPlay, then the mulligan answered as MulliganPresenter does.</summary>
        protected void Begin(int replace = 0)
        {
            Levels.BeginPlay();
            Exec.EnqueueCommand(new ResolveMulliganCommand(Mulligan.Offered.Skip(replace).ToList(), Mulligan.Offered.Take(replace).ToList()));
        }

        protected CardInstance Give(string id)
        {
            var card = Cards.CreateCardInstance(id);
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

        protected Hex FreeAllyTile => Get<BoardService>().LegalPlacements(false).First();

        protected static (string, string) Card(string id, string body) =>
            ("Cards/" + id, $"{{'Id':'{id}','DisplayName':'{id}',{body}}}".Replace('\'', '"'));
    }
}
