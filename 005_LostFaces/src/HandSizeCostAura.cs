using System;
using UnityEngine;

/// <summary>
/// Data only; never negative, so the cost can only drop.
/// </summary>
[Serializable]
public sealed class HandSizeCostAura : IAura
{
    // Cost reduction per card in the hand (excluding this card itself), resolved in CardAuraService.
    [SerializeField, Min(0)] public int PerCard = 1;
}
