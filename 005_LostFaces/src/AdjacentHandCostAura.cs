using System;
using UnityEngine;

/// <summary>
/// Adds cost to hand neighbours of a card holding it.
/// </summary>
[Serializable]
public sealed class AdjacentHandCostAura : IAura
{
    // Per-card cost bonus added to the two cards either side while this one is in hand.
    [SerializeField] public int Bonus = 1;
}
