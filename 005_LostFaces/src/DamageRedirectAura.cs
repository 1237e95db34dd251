using System;

/// <summary>
/// Carries no data; its presence enables redirection.
/// </summary>
[Serializable]
public sealed class DamageRedirectAura : IAura
{
    // Empty data-only marker: its presence enables damage redirection.
}
