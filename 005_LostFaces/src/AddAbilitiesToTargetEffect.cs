/*
 * Targeted effect that grants the target the configured list of extra ability definitions through
 * an AddAbilitiesCommand.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AddAbilitiesToTargetEffect : TargetedAbilityEffect
{
    /// <summary>
    /// SerializeReference keeps each entry's concrete AbilityDefinition subclass.
    /// </summary>
    [SerializeReference] private List<AbilityDefinition> abilitiesToAdd = new List<AbilityDefinition>();

    public override IGameCommand CreateCommandForTarget(LevelState state, CardInstance target = null, CardInstance owner = null)
    {
        return new AddAbilitiesCommand(target, abilitiesToAdd);
    }

    public override bool CanTrigger(LevelState state, CardInstance target = null, CardInstance owner = null)
    {
        // A missing target or an empty list makes the card ineligible during targeting.
        return target != null && abilitiesToAdd != null && abilitiesToAdd.Count > 0;
    }
}
