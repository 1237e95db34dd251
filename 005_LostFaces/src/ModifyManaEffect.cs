using System;
using UnityEngine;

// Adds (or removes) from the player's mana or max mana. `modifier` may be negative to remove
// mana/max-mana.
[Serializable]
public sealed class ModifyManaEffect : IAbilityEffect
{
    [SerializeField] private ManaTarget manaTarget;
    [SerializeField] private int modifier;

    /// <summary>
    /// Any value other than Max changes current mana.
    /// </summary>
    public IGameCommand CreateCommandForTarget(LevelState state, CardInstance target, CardInstance owner) => manaTarget switch
    {
        ManaTarget.Max => new PlayerManaMaxModifyCommand(modifier),
        _ => new PlayerManaModifyCommand(modifier),
    };

    /// <summary>
    /// Zero changes nothing, so it does not fire.
    /// </summary>
    public bool CanTrigger(LevelState state, CardInstance target = null, CardInstance source = null)
        => modifier != 0;
}
