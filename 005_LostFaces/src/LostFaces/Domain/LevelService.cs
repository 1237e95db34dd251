/*
 * Runs a level's lifecycle on top of the command executor: a fresh start, a resume from saved
 * state, card play from the hand, and the end-of-level check. Start and Resume both clear the
 * scheduler and publish OnLevelStarted. Start then enqueues setup commands. Resume instead
 * re-raises moves for cards already in hand and on board. Playing a card charges its cost first,
 * then enqueues placement or graveyard moves followed by trigger commands, so effects run in
 * executor order. Auras are reprocessed before each command starts and after each one executes.
 * The end check runs at command start and on every combat clock advance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norvatia.DI;
using R3;

namespace LostFaces.Domain;

public sealed class LevelService
{
    [Inject]
    private CardAuraService _cardAuraService;

    [Inject]
    private CardService _cardService;

    [Inject]
    private LevelState _levelState;

    [Inject]
    private BoardService _boardService;

    [Inject]
    private CommandExecutor _commandExecutor;

    [Inject]
    private ScheduledCommandService _scheduler;

    [Inject]
    private GameConfig _gameConfig;

    [Inject]
    private CombatTickService _combatTick;

    /// <summary>
    /// CheckLevelEnd publishes on _onLevelEnded whenever it runs while IsInProgress is true and an
    /// end condition holds. This class never clears IsInProgress, so only something outside it,
    /// such as LevelState.MarkEnded, stops repeated publications.
    /// </summary>
    private readonly Subject<Unit> _onLevelStarted = new();
    private readonly Subject<Unit> _onGoLive = new();
    private readonly Subject<LevelResult> _onLevelEnded = new();
    private readonly Subject<CardInstance> _onNotEnoughMana = new();
    private readonly CompositeDisposable _disposables = new();

    public Observable<Unit> OnLevelStarted => _onLevelStarted;

    public Observable<Unit> OnGoLive => _onGoLive;

    public bool IsResuming { get; private set; }
    public Observable<LevelResult> OnLevelEnded => _onLevelEnded;

    public Observable<CardInstance> OnNotEnoughMana => _onNotEnoughMana;

    public LevelEndReason DefeatReason { get; private set; }

    /// <summary>
    /// Subscriptions live in _disposables. Reprocessing auras both at command start and after
    /// execution keeps them current before and after any state change a command makes.
    /// </summary>
    [Inject]
    public void Initialize()
    {
        _commandExecutor.OnCommandStart.Subscribe(OnCommandStart).AddTo(_disposables);
        _commandExecutor.OnCommandExecuted.Subscribe(_ => { _cardAuraService.ProcessAuras(_levelState); }).AddTo(_disposables);
        _combatTick.OnClockAdvanced.Subscribe(_ => { CheckLevelEnd(); }).AddTo(_disposables);
    }

    /// <summary>
    /// The scheduler is cleared first so delayed commands from an earlier level, such as pending
    /// corruption charges, cannot fire into this one. BeginWinCondition is called directly, whereas
    /// the hero and minion setup goes through the executor queue.
    /// </summary>
    public void Start()
    {
        _scheduler.Clear();
        IsResuming = false;
        _onLevelStarted.OnNext(Unit.Default);

        if (!_levelState.IsTutorial)
        {
            var cardInstance = _cardService.CreateCardInstance("player");
            // In a non-tutorial level, the hero is placed at the bottom centre of the ally grid
            // before its move to the board is enqueued.
            cardInstance.State.BoardHex = _levelState.AllyGrid.BottomCenter;
            _commandExecutor.EnqueueCommand(new CardMoveCommand(cardInstance, Zone.Board));
        }

        SummonStartingMinions();

        _levelState.BeginWinCondition();

        if (_levelState.IsTutorial)
        {
            _commandExecutor.EnqueueCommand(new SetEnemyClockSuspendedCommand(true));
            _commandExecutor.EnqueueCommand(new SetManaRegenSuspendedCommand(true));
            _commandExecutor.EnqueueCommand(new SetAllyIntervalsSuspendedCommand(true));
            // The current corruption is negated at enqueue time, so a value of 3.5 queues a change
            // of -3.5 and brings it to zero.
            _commandExecutor.EnqueueCommand(new ModifyCorruptionCommand(-_levelState.Corruption));
            _commandExecutor.EnqueueCommand(new ResolveMulliganCommand(Array.Empty<CardInstance>(),
                Array.Empty<CardInstance>()));
        }
    }

    /// <summary>
    /// A null StartingMinions list and null entries are skipped. Each summon receives the board
    /// count as it was when enqueued.
    /// </summary>
    private void SummonStartingMinions()
    {
        var startingMinions = _levelState.CurrentLevel?.StartingMinions;
        if (startingMinions == null)
            return;
        foreach (var def in startingMinions)
        {
            if (def == null)
                continue;
            _commandExecutor.EnqueueCommand(new CardSummonCommand(def, new[] { _levelState.Board.Count }));
        }
    }

    public void BeginPlay()
    {
        _commandExecutor.EnqueueCommand(new OpenMulliganCommand(_gameConfig.HandSize));
    }

    /// <summary>
    /// Clearing IsTutorial makes the level count as ongoing for saving and lets DrawNextCard
    /// reshuffle when the deck wraps.
    /// </summary>
    public void GoLive()
    {
        _levelState.IsTutorial = false;
        _onGoLive.OnNext(Unit.Default);
    }

    /// <summary>
    /// The saved hand and board are re-announced through RaiseEvent rather than the queue. Board
    /// cards without a saved position get a spawn tile. The zero mana change announces mana without
    /// altering it. The final OnCommandStart(null) processes auras and checks for an end at once,
    /// so a save where the hero is already dead ends immediately.
    /// </summary>
    public void Resume()
    {
        _scheduler.Clear();
        IsResuming = true;
        _onLevelStarted.OnNext(Unit.Default);
        _commandExecutor.RaiseEvent(new BeginCombatCommand());

        foreach (var card in _levelState.Hand)
            _commandExecutor.RaiseEvent(new CardMoveCommand(card, Zone.Hand));

        foreach (var card in _levelState.Board)
            _commandExecutor.RaiseEvent(new CardMoveCommand(card, Zone.Board));

        foreach (var card in _levelState.Board)
            if (!card.State.HasBoardPosition)
                AssignSpawnTile(card);

        _commandExecutor.RaiseEvent(new PlayerManaModifyCommand(0));

        OnCommandStart(null);
    }

    public bool RequiresTargetOnPlay(CardInstance card) =>
        GetTargetedAbilitiesOnPlay(card).Any();

    /// <summary>
    /// A target must be eligible for every OnPlayed ability that needs player input. For example,
    /// if one ability allows {x, y, z} and another allows {y, z, w}, the candidates are {y, z}. The
    /// lazy Intersect chain is materialized by ToList.
    /// </summary>
    public IReadOnlyList<CardInstance> GetTargetingCandidates(CardInstance card)
    {
        var abilities = GetTargetedAbilitiesOnPlay(card).ToList();
        if (abilities.Count == 0)
            return Array.Empty<CardInstance>();

        IEnumerable<CardInstance> candidates = null;
        foreach (var ability in abilities)
        {
            var eligible = ability.GetEligibleTargets(_levelState, card);
            candidates = candidates == null ? eligible : candidates.Intersect(eligible);
        }

        return candidates?.ToList() ?? (IReadOnlyList<CardInstance>)Array.Empty<CardInstance>();
    }

    public bool PlayCardWithTarget(CardInstance card, CardInstance target)
    {
        if (target == null)
            return false;
        var eligible = GetTargetingCandidates(card);
        if (!eligible.Contains(target))
            return false;
        // The target is stored before PlayCard runs and stays on the card even if PlayCard
        // refuses.
        card.LastAbilityTarget = target;
        return PlayCard(card);
    }

    /// <summary>
    /// This checks the target pool for a column pool. It does not check the picker's
    /// RequiresPlayerInput as GetTargetedAbilitiesOnPlay does.
    /// </summary>
    public bool RequiresColumnTargetOnPlay(CardInstance card)
    {
        if (card?.Definition?.Abilities == null)
            return false;
        return card.Definition.Abilities.Any(a =>
            a is SelfAbility s && s.Trigger == SelfTrigger.OnPlayed &&
            a.Effect is TargetedAbilityEffect t && t.TargetPool is ColumnPool);
    }

    public bool PlayCardWithColumn(CardInstance card, int column)
    {
        // The column is stored as given and stays on the card even if PlayCard refuses.
        card.LastAimedColumn = column;
        return PlayCard(card);
    }

    private IEnumerable<AbilityDefinition> GetTargetedAbilitiesOnPlay(CardInstance card)
    {
        if (card?.Definition?.Abilities == null)
            return Enumerable.Empty<AbilityDefinition>();
        return card.Definition.Abilities.Where(a =>
            a is SelfAbility s && s.Trigger == SelfTrigger.OnPlayed &&
            a.Effect is TargetedAbilityEffect t && t.TargetPicker is { RequiresPlayerInput: true });
    }

    /// <summary>
    /// When the board service finds no tile, the card falls back to the centre seed of its own
    /// side's grid, without an occupancy check.
    /// </summary>
    public void AssignSpawnTile(CardInstance card)
    {
        if (card == null)
            return;
        if (card.State.HasBoardPosition)
            return;
        if (!_boardService.TryChooseSpawnTile(card, out var tile))
            tile = _levelState.GridFor(card).CenterSeed;
        EnqueueCommand(new SetBoardPositionCommand(card, tile));
    }

    /// <summary>
    /// Refusals happen before anything is charged: a card is refused while channelling or charging,
    /// and a character is refused without a legal tile on its side. Only cards that were in the
    /// hand pay a cost and raise play triggers. A card played from elsewhere is only moved.
    /// </summary>
    public bool PlayCard(CardInstance card, Hex? tile = null)
    {
        if (card.IsChannelling)
            return false;

        if (card.IsCharging)
            return false;

        var isCharacter = card.Definition.Type == CardType.Character;
        if (isCharacter)
        {
            if (!tile.HasValue || !_boardService.IsLegalPlacement(tile.Value, card.IsEnemyBoardSide()))
                return false;
        }

        var wasInHand = _levelState.Hand.Contains(card);
        if (wasInHand)
        {
            if (card.Definition.CostType == CardCostType.Corruption)
            {
                _levelState.LastPlayedCardCost = card.Cost;
                // A corruption cost has no affordability check. It is applied through the
                // scheduler after ProjectileTravelSeconds rather than at once.
                _scheduler.Schedule(new ModifyCorruptionCommand(card.Cost, card), _gameConfig.ProjectileTravelSeconds);
            }
            else
            {
                // Mana is checked before anything is charged, so a refusal leaves state unchanged.
                if (_levelState.Mana < card.Cost)
                {
                    // With Mana 3 and Cost 5, listeners are told and nothing is enqueued.
                    _onNotEnoughMana.OnNext(card);
                    return false;
                }

                _levelState.LastPlayedCardCost = card.Cost;
                EnqueueCommand(new PlayerManaModifyCommand(-card.Cost));
            }

            if (card.Definition.Type == CardType.Spell)
                _levelState.NextSpellDiscount = 0;

            if (_levelState.EnemyState?.PausedUntilCardPlayed == true)
                EnqueueCommand(new ResumeEnemyCommand());
        }

        if (isCharacter)
        {
            // The board position is enqueued before the move to the board, so the card arrives
            // with its tile set.
            EnqueueCommand(new SetBoardPositionCommand(card, tile.Value));
            EnqueueCommand(new CardMoveCommand(card, Zone.Board));
        }
        else
        {
            EnqueueCommand(new CardMoveCommand(card, Zone.Graveyard));
        }

        if (wasInHand)
        {
            // Trigger order is the target's OnTargetedBySpell (non-characters only), then the
            // card's OnPlayed, then the reactive OnCardPlayed, then the spell or character
            // bookkeeping.
            if (!isCharacter && card.LastAbilityTarget != null)
                EnqueueCommand(new RaiseCardSelfTriggerCommand(card.LastAbilityTarget, SelfTrigger.OnTargetedBySpell));
            EnqueueCommand(new RaiseCardSelfTriggerCommand(card, SelfTrigger.OnPlayed));
            EnqueueCommand(new RaiseReactiveTriggerCommand(ReactiveTrigger.OnCardPlayed, card));
            if (card.Definition.Type == CardType.Spell)
            {
                EnqueueCommand(new SetLastSpellCastCommand(card.Definition));
                EnqueueCommand(new RaiseReactiveTriggerCommand(ReactiveTrigger.OnSpellCast, card));
            }
            else if (isCharacter)
            {
                EnqueueCommand(new SetLastCharacterCommand(card.Definition));
            }
        }

        return true;
    }

    /// <summary>
    /// The command argument is unused, which is why Resume can pass null.
    /// </summary>
    private void OnCommandStart(IGameCommand cmd)
    {
        _cardAuraService.ProcessAuras(_levelState);

        CheckLevelEnd();
    }

    /// <summary>
    /// The conditions are checked in priority order, so a hero death in the same step as an enemy
    /// death counts as a defeat. A victory through the win condition leaves DefeatReason unchanged.
    /// </summary>
    private void CheckLevelEnd()
    {
        if (!_levelState.IsInProgress)
            return;

        if (_levelState.IsPlayerDead)
        {
            DefeatReason = LevelEndReason.HeroDied;
            _onLevelEnded.OnNext(LevelResult.Defeat);
        }
        else if (_levelState.IsEnemyDead)
        {
            // Enemy death is a victory; its reason is recorded too.
            DefeatReason = LevelEndReason.EnemyDied;
            _onLevelEnded.OnNext(LevelResult.Victory);
        }
        else if (_levelState.Corruption >= _levelState.MaxCorruption)
        {
            // With MaxCorruption 10, corruption reaching exactly 10 is already a defeat.
            DefeatReason = LevelEndReason.CorruptionMaxed;
            _onLevelEnded.OnNext(LevelResult.Defeat);
        }
        else if (_levelState.IsVictory())
        {
            _onLevelEnded.OnNext(LevelResult.Victory);
        }
    }

    private void EnqueueCommand(IGameCommand cmd)
    {
        _commandExecutor.EnqueueCommand(cmd);
    }
}
