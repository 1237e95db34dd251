using System;
using UnityEngine;

/// <summary>
/// Never below 1, so it can only slow regeneration.
/// </summary>
[Serializable]
public sealed class ManaRegenSlowAura : IAura
{
    // regen-period multiplier; multiple auras  multiply together (2 auras -> x4).
    [SerializeField, Min(1f)] public float Multiplier = 2f;
}
