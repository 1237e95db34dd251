/*
 * Passes when the target's definition has the configured tribe. A null target or definition fails,
 * and the source is ignored.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class TribeCondition : IAbilityCondition
{
    [SerializeField] private CardTribe tribe;

    public bool CheckCondition(LevelState state, CardInstance source, CardInstance target)
        => target?.Definition != null && target.Definition.Tribe == tribe;
}
