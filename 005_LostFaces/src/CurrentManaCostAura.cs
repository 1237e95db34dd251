/*
 * Marker aura: CardAuraService sets such a hand card's cost to the player's current mana.
 */
using System;

[Serializable]
public sealed class CurrentManaCostAura : IAura { }
