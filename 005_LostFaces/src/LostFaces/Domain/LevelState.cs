/*
 * Holds the mutable state of one level, including mana, corruption, card zones, timers and
 * suspension flags, and is serialized with Newtonsoft.Json so a level can be saved and resumed.
 * The hand, deck, graveyard and board are private lists saved under their JsonProperty names and
 * exposed read-only. Derived values such as MaxMana, the multipliers and the hero lookup are
 * JsonIgnore and recomputed from the zones. Reset prepares a fresh level. OnDeserialized rebuilds
 * what is not saved: the lazily built hex grids and the enemy card reference. The level's win
 * condition is consulted at level start, combat start, each victory check and each draw.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Norvatia.DI;
using UnityEngine;

namespace LostFaces.Domain;

public class LevelState
{
    private const int EnemyColumnOrigin = 1000;

    [Inject]
    private CardService _cardService;

    [Inject]
    private LevelCatalog _levelCatalog;

    [Inject]
    private GameConfig _gameConfig;

    private HexGrid _allyGrid;
    private HexGrid _enemyGrid;

    public int Mana { get; set; }

    public int BaseMaxMana { get; set; }

    public float ManaChargeAccumulator { get; set; }

    /// <summary>
    /// Only board cards add their MaxManaAura bonus. For example, a base of 5 with two board auras
    /// of 1 and 2 gives 8.
    /// </summary>
    [JsonIgnore]
    public int MaxMana => BaseMaxMana + _board.Sum(c => (c.Definition.Aura as MaxManaAura)?.Bonus ?? 0);

    /// <summary>
    /// Only hand cards count, and their multipliers compound. Two slow auras of 0.5 give 0.25, and
    /// an empty hand gives 1.
    /// </summary>
    [JsonIgnore]
    public float ManaRegenMultiplier
    {
        get
        {
            var multiplier = 1f;
            foreach (var card in _hand)
                if (card.Definition.Aura is ManaRegenSlowAura slow)
                    multiplier *= slow.Multiplier;
            return multiplier;
        }
    }

    [JsonIgnore]
    public float CostDecaySpeedMultiplier
    {
        get
        {
            var multiplier = 1f;
            foreach (var card in _hand)
                if (card.Definition.Aura is CostDecaySpeedAura decay)
                    multiplier *= decay.Multiplier;
            return multiplier;
        }
    }

    public int LastHealAmount { get; set; }

    [JsonIgnore]
    public System.Collections.Generic.IReadOnlyList<CardDefinition> AllCards => _cardService.All;

    [JsonIgnore]
    public CardDefinition LastSpellCast { get; set; }

    [JsonIgnore]
    public CardDefinition LastCharacterPlayed { get; set; }

    /// <summary>
    /// A value of -1 means no card has been played since Reset.
    /// </summary>
    [JsonIgnore] public int LastPlayedCardCost { get; set; } = -1;

    public int NextSpellDiscount { get; set; }

    public EnemyState EnemyState { get; set; } = new();

    public float Corruption { get; set; }

    [JsonIgnore]
    public float MaxCorruption => CurrentLevel != null ? CurrentLevel.MaxCorruption : 0f;

    /// <summary>
    /// MaxCorruption is 0 when no level is loaded, and the guard avoids dividing by it. Corruption
    /// 15 with a maximum of 10 clamps to 1.
    /// </summary>
    [JsonIgnore] public float Corruption01 => MaxCorruption > 0 ? Mathf.Clamp01(Corruption / MaxCorruption) : 0f;

    public string LevelId { get; set; }

    public string EnemyId { get; set; }

    public bool IsInProgress { get; set; }

    public bool IsTutorial { get; set; }

    public bool EnemyClockSuspended { get; set; }

    public bool ManaRegenSuspended { get; set; }

    public bool AllyIntervalsSuspended { get; set; }

    [JsonIgnore]
    public CardInstance EnemyCard { get; private set; }

    /// <summary>
    /// The hero is searched for on the board, then in the hand, then in the graveyard. It is null
    /// if the hero is only in the deck or absent, in which case IsPlayerDead is false.
    /// </summary>
    [JsonIgnore]
    public CardInstance PlayerCard =>
        _board.FirstOrDefault(c => c.IsHero())
        ?? _hand.FirstOrDefault(c => c.IsHero())
        ?? _graveyard.FirstOrDefault(c => c.IsHero());

    [JsonIgnore]
    public bool IsPlayerDead => PlayerCard is { IsDead: true };

    /// <summary>
    /// The enemy counts as dead by health alone, not by IsDead.
    /// </summary>
    [JsonIgnore]
    public bool IsEnemyDead => EnemyCard != null && EnemyCard.Health <= 0;

    /// <summary>
    /// The level is looked up in the catalog on every access.
    /// </summary>
    [JsonIgnore]
    public LevelDefinition CurrentLevel => _levelCatalog.GetLevelById(LevelId);

    [JsonIgnore]
    public WinCondition WinCondition => CurrentLevel?.WinCondition;

    // A tutorial that has not gone live is not resumable: its script starts only with the level's start.
    [JsonIgnore]
    public bool HasOngoingLevel => IsInProgress && !IsTutorial && !string.IsNullOrEmpty(LevelId);

    [JsonIgnore]
    public GameConfig Config => _gameConfig;

    /// <summary>
    /// Each grid is built on first use from the current level's columns, so a level must be loaded
    /// first. The grids are cached until Reset or deserialization clears them. The enemy grid is
    /// built with EnemyColumnOrigin where the ally grid uses 0.
    /// </summary>
    [JsonIgnore]
    public HexGrid AllyGrid =>
        _allyGrid ??= new HexGrid(CurrentLevel.AllyColumns, _gameConfig.HexSize, 0);

    [JsonIgnore]
    public HexGrid EnemyGrid =>
        _enemyGrid ??= new HexGrid(CurrentLevel.EnemyColumns, _gameConfig.HexSize, EnemyColumnOrigin);

    public HexGrid GridFor(bool enemySide) => enemySide ? EnemyGrid : AllyGrid;

    public HexGrid GridFor(CardInstance card) => GridFor(card != null && card.IsEnemyBoardSide());

    public float CombatElapsedSeconds { get; set; }

    public float CorruptionTickElapsed { get; set; }

    public float SbireSummonElapsed { get; set; }

    [JsonProperty("Hand")] private List<CardInstance> _hand = new();

    [JsonProperty("Deck")] private List<CardInstance> _deck = new();

    [JsonProperty("Graveyard")] private List<CardInstance> _graveyard = new();

    [JsonProperty("Board")] private List<CardInstance> _board = new();

    [JsonProperty("DrawIndex")] private int _drawIndex;

    [JsonIgnore]
    public IReadOnlyList<CardInstance> Hand => _hand;

    [JsonIgnore]
    public IReadOnlyList<CardInstance> Deck => _deck;

    [JsonIgnore]
    public IReadOnlyList<CardInstance> Graveyard => _graveyard;

    [JsonIgnore]
    public IReadOnlyList<CardInstance> Board => _board;

    /// <summary>
    /// TypeNameHandling.Auto writes the concrete type when it differs from the declared one, so
    /// derived win-condition states survive a save and load.
    /// </summary>
    [JsonProperty("WinConditionState", TypeNameHandling = TypeNameHandling.Auto)] private WinConditionState _winConditionState;

    [JsonIgnore]
    public WinConditionState WinConditionState => _winConditionState;

    /// <summary>
    /// The grids are cleared and the board emptied before EnsureEnemyCard, so a new enemy card is
    /// always created and placed on the new level's enemy grid. The deck is copied with ToList, so
    /// shuffling never reorders the caller's sequence.
    /// </summary>
    public void Reset(LevelDefinition level, IEnumerable<CardInstance> deck, bool shuffle = true,
        bool isTutorial = false)
    {
        Mana = 0;
        BaseMaxMana = _gameConfig.InitialMaxMana;
        ManaChargeAccumulator = 0f;
        LastHealAmount = 0;
        LastSpellCast = null;
        LastCharacterPlayed = null;
        LastPlayedCardCost = -1;
        NextSpellDiscount = 0;
        Corruption = level.InitialCorruption;
        CombatElapsedSeconds = 0f;
        CorruptionTickElapsed = 0f;
        SbireSummonElapsed = 0f;
        LevelId = level.Id;
        EnemyId = level.Enemy.Id;
        IsInProgress = true;
        IsTutorial = isTutorial;
        EnemyClockSuspended = false;
        ManaRegenSuspended = false;
        AllyIntervalsSuspended = false;
        _allyGrid = null;
        _enemyGrid = null;
        EnemyState = new EnemyState();

        _hand.Clear();
        _board.Clear();
        _graveyard.Clear();
        _winConditionState = level.WinCondition?.CreateState();

        EnsureEnemyCard();

        _deck = deck.ToList();
        if (shuffle)
            _deck.Shuffle();
        _drawIndex = 0;
    }

    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        // The loaded level may have other columns than the one played before.
        _allyGrid = _enemyGrid = null;
        if (!string.IsNullOrEmpty(EnemyId))
            EnsureEnemyCard();
    }

    /// <summary>
    /// Null board entries are dropped before the search. An existing board card with the enemy's id
    /// is reused, otherwise a new one is created at the enemy grid's centre seed. If the definition
    /// is not found, EnemyCard keeps its previous value.
    /// </summary>
    private void EnsureEnemyCard()
    {
        var enemyDef = _cardService.GetCardById(EnemyId);
        if (enemyDef == null)
            return;
        _board.RemoveAll(c => c == null);
        EnemyCard = _board.FirstOrDefault(c => c.Definition.Id == EnemyId);
        if (EnemyCard != null)
            return;
        EnemyCard = new CardInstance(enemyDef);
        EnemyCard.State.BoardHex = EnemyGrid.CenterSeed;
        _board.Add(EnemyCard);
    }

    public bool IsVictory()
    {
        return WinCondition?.IsMet(this) == true;
    }

    public void BeginWinCondition()
    {
        WinCondition?.OnLevelStart(this);
    }

    public void NotifyCombatStarted()
    {
        WinCondition?.OnCombatStart(this);
    }

    /// <summary>
    /// The deck is cyclic: entries are never removed, and each draw returns a fresh instance of the
    /// entry's definition. With 3 cards, the draws read indexes 0, 1 and 2, then the index wraps to
    /// 0 and the deck reshuffles, except in a tutorial, where the order repeats.
    /// </summary>
    public CardInstance DrawNextCard()
    {
        var overridden = WinCondition?.InterceptDraw(this);
        if (overridden != null)
            return overridden;

        if (_deck.Count == 0)
            return null;

        var card = _deck[_drawIndex];
        _drawIndex++;
        if (_drawIndex >= _deck.Count)
        {
            _drawIndex = 0;
            if (!IsTutorial)
                _deck.Shuffle();
        }

        return CardFactory.CreateInstance(card.Definition);
    }

    /// <summary>
    /// A MaxHandSize of 0 or less means no limit. An index outside 0 to Count appends, so a hand of
    /// 2 with index 5 appends.
    /// </summary>
    public bool AddToHand(CardInstance card, int insertIndex = -1)
    {
        if (_gameConfig.MaxHandSize > 0 && _hand.Count >= _gameConfig.MaxHandSize)
            return false;
        if (insertIndex < 0 || insertIndex > _hand.Count)
            _hand.Add(card);
        else
            _hand.Insert(insertIndex, card);
        return true;
    }

    public void RemoveFromHand(CardInstance card)
    {
        _hand.Remove(card);
    }

    public void AddToGraveyard(CardInstance card)
    {
        _graveyard.Add(card);
    }

    public void RemoveFromGraveyard(CardInstance card)
    {
        _graveyard.Remove(card);
    }

    /// <summary>
    /// Adding a card already on the board does nothing, and its intervals are only reset on an
    /// actual add.
    /// </summary>
    public void AddToBoard(CardInstance card)
    {
        if (_board.Contains(card))
            return;

        _board.Add(card);
        card.ResetIntervals();
    }

    public void RemoveFromBoard(CardInstance card)
    {
        _board.Remove(card);
    }

    /// <summary>
    /// A hex outside the side's grid is never free. Dead cards, cards on the other side, the
    /// ignored card and cards without a position never block. With allowOnTop, cards that accept a
    /// card on top do not block either.
    /// </summary>
    public bool IsTileFree(bool enemySide, Hex hex, CardInstance ignore = null, bool allowOnTop = false)
    {
        var grid = GridFor(enemySide);
        if (!grid.Contains(hex))
            return false;
        foreach (var other in _board)
        {
            if (other == null || other == ignore || other.IsDead || other.IsEnemyBoardSide() != enemySide)
                continue;
            if (allowOnTop && other.Definition.CanPlayCardOnTop)
                continue;
            if (other.State.HasBoardPosition && other.State.BoardHex == hex)
                return false;
        }
        return true;
    }

    /// <summary>
    /// This returns the first live card on that side and hex that accepts a card on top, or null.
    /// </summary>
    public CardInstance TileOccupantOnTop(bool enemySide, Hex hex, CardInstance ignore = null)
    {
        foreach (var other in _board)
            if (other != null && other != ignore && !other.IsDead &&
                other.Definition.CanPlayCardOnTop && other.IsEnemyBoardSide() == enemySide &&
                other.State.HasBoardPosition && other.State.BoardHex == hex)
                return other;
        return null;
    }

    public bool CanAfford(CardInstance card)
    {
        if (card == null)
            return false;
        if (card.Definition.CostType == CardCostType.Corruption)
            return true;
        return Mana >= card.Cost;
    }

    /// <summary>
    /// Enemy-school cards spawn on the enemy side unless SpawnsOnAllyBoard is set. Every tile of
    /// that grid is scanned until a free one is found.
    /// </summary>
    public bool CanSpawn(CardDefinition def)
    {
        if (def == null)
            return false;
        var enemySide = def.School == CardSchool.Enemy && !def.SpawnsOnAllyBoard;
        var grid = GridFor(enemySide);
        foreach (var tile in grid.AllTiles())
            if (IsTileFree(enemySide, tile))
                return true;
        return false;
    }

    /// <summary>
    /// The board is checked first, and the deck is never reported, so deck cards give Zone.None.
    /// </summary>
    public Zone GetZoneOf(CardInstance card)
    {
        if (card == null)
            return Zone.None;
        if (_board.Contains(card))
            return Zone.Board;
        if (_hand.Contains(card))
            return Zone.Hand;
        if (_graveyard.Contains(card))
            return Zone.Graveyard;
        return Zone.None;
    }

    /// <summary>
    /// After this, LevelService stops checking for level end and HasOngoingLevel becomes false.
    /// </summary>
    public void MarkEnded()
    {
        IsInProgress = false;
    }
}
