using System;

/// <summary>
/// Carries no data; its presence on a card is what matters.
/// </summary>
[Serializable]
public sealed class AdditionalOnDeathTriggerAura : IAura
{
    // Empty data-only marker.
}
