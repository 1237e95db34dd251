using System;
using UnityEngine;

/// <summary>
/// Data only; never negative, so the cost can only drop.
/// </summary>
[Serializable]
public sealed class HeroMissingHealthCostAura : IAura
{
    // Cost reduction per point of the hero's missing health, resolved in CardAuraService.
    [SerializeField, Min(0)] public int PerHealth = 1;
}
