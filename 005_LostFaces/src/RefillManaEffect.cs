/*
 * Untargeted effect that tops mana up by adding the current gap.
 */
using System;
using UnityEngine;

// refills the player's mana to max.
[Serializable]
public sealed class RefillManaEffect : IAbilityEffect
{
    /// <summary>
    /// The delta is fixed when built: 3 of 7 mana adds 4.
    /// </summary>
    public IGameCommand CreateCommandForTarget(LevelState state, CardInstance target = null, CardInstance owner = null)
        => new PlayerManaModifyCommand(state.MaxMana - state.Mana);

    public bool CanTrigger(LevelState state, CardInstance target = null, CardInstance owner = null)
        => state.Mana < state.MaxMana;
}
