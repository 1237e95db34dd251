using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Base runtime card wrapper.
/// </summary>
[Newtonsoft.Json.JsonConverter(typeof(CardInstanceConverter))]
public class CardInstance
{
    /// <summary>
    /// Abilities granted mid-run by AddAbility effects. Included in AllAbilities.
    /// </summary>
    public List<AbilityDefinition> AddedAbilities { get; } = new List<AbilityDefinition>();
    
    // Elapsed clock per SelfAbility.Duration, driven by TickIntervals.
    private readonly Dictionary<SelfAbility, float> _intervalElapsed = new Dictionary<SelfAbility, float>();

    public CardInstance(CardState initialState, CardDefinition definition)
    {
        Definition = definition;
        State = initialState;
    }

    /// <summary>
    /// Base stats are copied from the definition first; a cost-decay definition then replaces the
    /// base cost with a fresh roll, so two instances of the same card can start at different costs.
    /// </summary>
    public CardInstance(CardDefinition definition) : this(new CardState(), definition)
    {
        State.BaseHealth = definition.BaseHealth;
        State.BaseAttack = definition.BaseAttack;
        State.BaseCost = definition.BaseCost;
        State.IsSpectral = definition.Id == "spectral_image";

        if (definition.CostDecay != null)
        {
            State.BaseCost = definition.CostDecay.RollCost();
        }
    }

    public int Health => State.Health;

    public int Cost => State.Cost;

    public bool IsDead => State.IsDead;

    /// <summary>
    /// True while the card is immune to all damage (spectral invisibility window).
    /// </summary>
    public bool IsInvisible => State.InvisibleSecondsRemaining > 0f;

    public bool HasCostDecay => Definition.CostDecay != null;

    /// <summary>
    /// True when this card is locked in a multi-second action (bellows/torch cooldown,
    /// resolvable trap, cursed key spin, darkness trap).
    /// </summary>
    public bool HasChannel => Definition.ChannelSeconds > 0f;

    /// <summary>
    /// A card with no channel is never channelling; the action stays locked until ChannelElapsed
    /// reaches ChannelSeconds.
    /// </summary>
    public bool IsChannelling => HasChannel && State.ChannelElapsed < Definition.ChannelSeconds;

    public float ChannelProgress01
    {
        get
        {
            // Returns 1 with no channel so the progress display reads as complete and the division
            // by zero is never reached.
            if (!HasChannel) return 1f;
            return Mathf.Clamp01(State.ChannelElapsed / Definition.ChannelSeconds);
        }
    }

    /// <summary>
    /// True when this card is committing to a strike, locked in for the
    /// definition's ChargeSeconds.
    /// </summary>
    public bool HasCharge => Definition.ChargeSeconds > 0f;

    public bool IsCharging => HasCharge && State.ChargeElapsed < Definition.ChargeSeconds;

    public float ChargeProgress01
    {
        get
        {
            // Returns 1 with no charge, which also keeps ChargeSeconds of zero out of the
            // division.
            if (!HasCharge) return 1f;
            return Mathf.Clamp01(State.ChargeElapsed / Definition.ChargeSeconds);
        }
    }

    public CardDefinition Definition { get; set; }
    public CardState State { get; }

    /// <summary>
    /// The card most recently targeted by this card's ability.
    /// </summary>
    public CardInstance LastAbilityTarget { get; set; }

    /// <summary>
    /// Column this spell is currently aimed at.
    /// </summary>
    public int LastAimedColumn { get; set; }

    /// <summary>
    /// Definition abilities plus every ability added at runtime.
    /// </summary>
    public IEnumerable<AbilityDefinition> AllAbilities
        => (Definition.Abilities ?? Enumerable.Empty<AbilityDefinition>()).Concat(AddedAbilities);

    /// <summary>
    /// Every self-ability that includes an interval, the only ones with a meaningful trigger cadence.
    /// </summary>
    public IEnumerable<SelfAbility> IntervalAbilities
        => AllAbilities.OfType<SelfAbility>().Where(a => a.Trigger == SelfTrigger.OnInterval && a.Duration > 0f);

    /// <summary>
    /// Advances the cadence clock for one interval ability, reading its Duration live from the ability.
    /// </summary>
    public bool TickInterval(SelfAbility ability, float deltaTime, float durationOverride = 0f)
    {
        // A null ability or one with no positive Duration never fires and gets no clock entry.
        if (ability == null || ability.Duration <= 0f) return false;

        // An override only applies when positive, so passing zero or less keeps the ability's own
        // Duration.
        float threshold = durationOverride > 0f ? durationOverride : ability.Duration;
        _intervalElapsed.TryGetValue(ability, out float elapsed);
        elapsed += deltaTime;
        bool fires = elapsed >= threshold;
        // Subtracting the threshold rather than zeroing keeps any overshoot: with a threshold of 2
        // and an elapsed of 2.5, it fires and carries 0.5 into the next cycle.
        if (fires) elapsed -= threshold;
        _intervalElapsed[ability] = elapsed;
        // At most one firing per call, so a delta spanning several thresholds leaves the excess
        // banked and fires again on the following ticks.
        return fires;
    }

    /// <summary>
    /// Clears the cadence clock for every interval ability.
    /// </summary>
    public void ResetIntervals()
    {
        _intervalElapsed.Clear();
    }

    // ---- State-swap save/restore helpers ----

    /// <summary>
    /// Adds <paramref name="seconds"/> of progress to every interval ability's clock without
    /// any of the real ability firing, so a card transformed to the new
    /// form resumes where the old form left off.
    /// </summary>
    public void AdvanceIntervals(float seconds)
    {
        // Clocks go past the threshold here without firing; the next TickInterval fires once and
        // keeps the remainder.
        foreach (SelfAbility ability in IntervalAbilities)
        {
            _intervalElapsed.TryGetValue(ability, out float elapsed);
            _intervalElapsed[ability] = elapsed + seconds;
        }
    }

    /// <summary>
    /// A snapshot of each interval ability's current elapsed seconds, aligned with
    /// <see cref="IntervalAbilities"/>. Used to save/restore interval state across a
    /// card's duplicate/restore state swap.
    /// </summary>
    public IReadOnlyList<float> IntervalElapsedSnapshot
        => IntervalAbilities.Select(a => _intervalElapsed.TryGetValue(a, out float e) ? e : 0f).ToList();

    /// <summary>
    /// Restores interval elapsed seconds from a snapshot taken with <see cref="IntervalElapsedSnapshot"/>.
    /// </summary>
    public void RestoreIntervalElapsed(IReadOnlyList<float> values)
    {
        // Clearing first means any ability past the end of the snapshot restarts from zero.
        _intervalElapsed.Clear();
        if (values == null) return;
        int i = 0;
        foreach (SelfAbility ability in IntervalAbilities)
        {
            // Values are matched by position in IntervalAbilities, so the snapshot only lines up
            // when the ability set and its order are unchanged.
            if (i >= values.Count) break;
            _intervalElapsed[ability] = values[i++];
        }
    }

    public void Modify(CardStat stat, int amount)
    {
        switch (stat)
        {
            case CardStat.Health:
                State.HealthMod += amount;
                break;
            case CardStat.Cost:
                State.CostMod += amount;
                break;
            case CardStat.Attack:
                State.AttackMod += amount;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(stat), stat, null);
        }
    }

    /// <summary>
    /// Setting health also wipes accumulated damage and the modifier, so the card ends at exactly
    /// the set value; cost and attack keep their damage-free behaviour.
    /// </summary>
    public void Set(CardStat stat, int value)
    {
        switch (stat)
        {
            case CardStat.Health:
                State.BaseHealth = value;
                State.HealthMod = 0;
                State.Damages = 0;
                break;
            case CardStat.Cost:
                State.BaseCost = value;
                State.CostMod = 0;
                break;
            case CardStat.Attack:
                State.BaseAttack = value;
                State.AttackMod = 0;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(stat), stat, null);
        }
    }

    public void Damage(int amount)
    {
        if (amount < 0)
        {
            throw new Exception("Damages can't be negative.");
        }

        int newDamage = amount;
        // Example: base 5, mod 0, damages 2, hit of 10 under a floor gives a cap of 4, so only 2
        // lands and health stays at 1.
        if (State.HealthFloorSecondsRemaining > 0f)
        {
            // Health-floor: cap total damage so effective health never drops below 1.
            int effectiveHealthBeforeDamage = Mathf.Max(State.BaseHealth + State.HealthMod - 1, 0);
            // Outer Max keeps the applied damage from going negative when existing damage already
            // exceeds the cap.
            newDamage = Mathf.Min(amount, Mathf.Max(0, effectiveHealthBeforeDamage - State.Damages));
        }

        State.Damages += newDamage;
        State.DamagesTaken += amount; // keeps the unrelated "times I was attacked" tracker 1:1 with actual attacks
    }

    public void Heal(int amount)
    {
        if (amount < 0)
        {
            throw new Exception("Healing can't be negative.");
        }

        // Healing only removes damage and never raises health above base plus modifier.
        State.Damages = Mathf.Max(State.Damages - amount, 0);
    }

    public CardStatState GetHealthState()
    {
        // Any damage shows as negative even when a positive modifier keeps health above base.
        if (State.Damages > 0) return CardStatState.Negative;
        if (State.Damages == 0 && State.HealthMod > 0) return CardStatState.Positive;
        return CardStatState.Normal;
    }

    public CardStatState GetStatState(CardStat stat)
    {
        switch (stat)
        {
            case CardStat.Health:
                return GetHealthState();
            case CardStat.Cost:
                return GetCostState();
            case CardStat.Attack:
                return GetAttackState();
            default:
                throw new ArgumentOutOfRangeException(nameof(stat), stat, null);
        }
    }

    public CardStatState GetAttackState()
    {
        if (State.AttackMod > 0) return CardStatState.Positive;
        if (State.AttackMod < 0) return CardStatState.Negative;
        return CardStatState.Normal;
    }

    public CardStatState GetCostState()
    {
        // Decaying cost is shown by a live progress bar instead of the color tint.
        if (HasCostDecay) return CardStatState.Normal;
        int cost = State.Cost;
        if (cost < State.BaseCost) return CardStatState.Positive;
        if (cost > State.BaseCost) return CardStatState.Negative;
        return CardStatState.Normal;
    }

    public bool IsHero()
    {
        return Definition.Id == "player";
    }

    /// <summary>
    /// True when this card is an enemy. Covers enemies on both boards.
    /// Excludes the hero card.
    /// </summary>
    public bool IsEnemySide() => Definition.School == CardSchool.Enemy && !IsHero();

    /// <summary>
    /// True when this is an enemy occupying the enemy board the player attacks.
    /// Excludes enemies inserted onto the player's own board by an aura.
    /// </summary>
    public bool IsEnemyBoardSide() => IsEnemySide() && !Definition.SpawnsOnAllyBoard;

    /// <summary>
    /// True when <paramref name="other"/> occupies a neighbouring cell of the same Side.
    /// </summary>
    public bool IsAdjacent(CardInstance other)
    {
        // A card is never adjacent to itself, and unplaced cards are never adjacent to anything.
        if (other == null || ReferenceEquals(this, other)) return false;
        if (!State.HasBoardPosition || !other.State.HasBoardPosition) return false;
        // Cards on opposite boards are never adjacent even if their hex coordinates are one step
        // apart.
        if (IsEnemyBoardSide() != other.IsEnemyBoardSide()) return false;
        return Hex.Distance(State.BoardHex, other.State.BoardHex) == 1;
    }
}
