using System;
using UnityEngine;

/// <summary>
/// Configures a CostDecayAbility (managed from a card's internal abilities):
/// this card's Cost ticks down one point every <see cref="IntervalSeconds"/>.
/// </summary>
[Serializable]
public class CostDecayDefinition
{
    /// <summary>
    /// Rolls a new BaseCost inside [CostMin, CostMax].
    /// </summary>
    public int RollCost()
    {
        // When the range is empty or inverted, the minimum is used, clamped to zero.
        if (CostMax <= CostMin) return Mathf.Max(0, CostMin);
        // Unity's integer Range excludes its upper bound, hence the plus one to make CostMax
        // reachable.
        return UnityEngine.Random.Range(CostMin, CostMax + 1);
    }
    
    [Min(0)]
    public int CostMin = 4;
    [Min(0)]
    public int CostMax = 8;
    
    [Min(0.01f)]
    public float IntervalSeconds = 1f;
}
