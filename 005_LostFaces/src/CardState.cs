using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Mutable per-card state.
/// </summary>
[Serializable]
public class CardState
{
    /// <summary>Sentinel for "not on the board", distinct from a real Hex cell.</summary>
    public const int Unplaced = int.MinValue;

    public int GetStat(CardStat stat)
    {
        return stat switch
        {
            CardStat.Health => Health,
            CardStat.Cost => Cost,
            CardStat.Attack => Attack,
            _ => throw new ArgumentOutOfRangeException(nameof(stat), stat, null)
        };
    }
    
    /// <summary>
    /// Health never reports below zero even when damage exceeds base plus modifier.
    /// </summary>
    public int Health => Mathf.Max(BaseHealth + HealthMod - Damages, 0);
    /// <summary>
    /// An aura override replaces base plus modifier entirely, then the hand bonus is added and the
    /// total clamped at zero: with override 3 and bonus -5 the cost is 0.
    /// </summary>
    public int Cost => Mathf.Max((AuraCostOverride ?? Mathf.Max(BaseCost + CostMod, 0)) + HandAuraCostBonus, 0);
    public int Attack => Mathf.Max(BaseAttack + AttackMod, 0);
    
    /// <summary>
    /// Board position when placed. Per-CardState so a duplicated card's copy doesn't
    /// carry over the original's cell assignment.
    /// </summary>
    [JsonIgnore]
    [NotCopied] public Hex BoardHex
    {
        get => new Hex(BoardQ, BoardR);
        set { BoardQ = value.Q; BoardR = value.R; }
    }

    [JsonIgnore]
    public bool HasBoardPosition => BoardQ != Unplaced;
    
    /// <summary>
    /// Excluded from copying so each clone keeps its own freshly generated id.
    /// </summary>
    [NotCopied] public string InstanceId { get; set; } = Guid.NewGuid().ToString("N");

    /// <summary>
    /// Unplaced in BoardQ alone marks an unplaced card, as HasBoardPosition checks only Q.
    /// </summary>
    [NotCopied] public int BoardQ { get; set; } = Unplaced;
    [NotCopied] public int BoardR { get; set; } = Unplaced;

    public int BaseHealth { get; set; }
    public int HealthMod { get; set; }
    public int BaseAttack { get; set; }
    public int AttackMod { get; set; }
    public int BaseCost { get; set; }
    public int CostMod { get; set; }
    /// <summary>
    /// Persistent, re-derivable per-evaluation Cost override (eg. BakinBud's all-odd remap). Null when no aura write is in effect.
    /// </summary>
    public int? AuraCostOverride { get; set; }

    /// <summary>
    /// Per-evaluation, additive, non-destructive bonus that HandCostAuraAbility adds on top of
    /// Cost while this card is held in an ally's hand. Reset-then-reapply by the
    /// effect (mirroring the RemapCostsEffect pattern) so leaving the aura's range or leaving the hand entirely cleanly reverts the modifier.
    /// </summary>
    [NotCopied] public int HandAuraCostBonus { get; set; }
    public int Damages { get; set; }
    public int DamagesTaken { get; set; }
    public float HealthFloorSecondsRemaining { get; set; }
    public float InvisibleSecondsRemaining { get; set; }
    public bool DivineShield { get; set; }
    
    /// <summary>
    /// Elapsed seconds of this card's own cost-decay countdown (a CostDecayAbility).
    /// </summary>
    public float DecayElapsed { get; set; }
    
    /// <summary>
    /// How far this card's current channel has run.
    /// </summary>
    public float ChannelElapsed { get; set; }

    /// <summary>
    /// How far this card's current charge has committed.
    /// </summary>
    public float ChargeElapsed { get; set; }

    [NotCopied] public bool IsDead { get; set; }
    
    [NotCopied] public bool HideCost { get; set; }
    public bool IsSpectral { get; set; }

    /// <summary>
    /// Every plain data property flagged to be copied when this state is duplicated.
    /// </summary>
    private static readonly PropertyInfo[] PersistentProperties = typeof(CardState)
        .GetProperties()
        .Where(p => p.CanRead && p.CanWrite)
        .Where(p => !Attribute.IsDefined(p, typeof(NotCopiedAttribute)))
        .ToArray();

    /// <summary>
    /// Returns a fresh CardState carrying this one's gameplay values.
    /// </summary>
    public CardState CloneAsNewCard()
    {
        var copy = new CardState();
        foreach (PropertyInfo prop in PersistentProperties)
        {
            prop.SetValue(copy, prop.GetValue(this));
        }

        return copy;
    }

    /// <summary>
    /// Overwrites this state's gameplay values with a copy of <paramref name="source"/>'s.
    /// </summary>
    public void AdoptStatsFrom(CardState source)
    {
        foreach (PropertyInfo prop in PersistentProperties)
        {
            // Properties marked NotCopied, such as position, id and death, are left as they were
            // on this state.
            prop.SetValue(this, prop.GetValue(source));
        }
    }
}
