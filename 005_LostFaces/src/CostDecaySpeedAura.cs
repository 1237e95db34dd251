using System;
using UnityEngine;

/// <summary>
/// Data only; several in hand multiply together.
/// </summary>
[Serializable]
public sealed class CostDecaySpeedAura : IAura
{
    // Multiplier applied to the hand's cost-decay rate while this card is in hand. Stack.
    [SerializeField] public float Multiplier = 1.1f;
}
