using System;
using UnityEngine;

/// <summary>
/// Data only; may be any integer in the inspector.
/// </summary>
[Serializable]
public sealed class MaxManaAura : IAura
{
    // How much max mana a card's aura instance contributes while the card is on the board.
    [SerializeField] public int Bonus = 1;
}
