using System;

/// <summary>
/// Carries no data; ModifyCorruptionEffect counts these cards on the board.
/// </summary>
[Serializable]
public sealed class CorruptionReductionAmplifierAura : IAura
{
    // Empty data-only marker: extra corruption reduction is computed in ModifyCorruptionEffect.
}
