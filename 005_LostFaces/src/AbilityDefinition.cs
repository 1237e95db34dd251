/*
 * Pairs a serialized effect with an optional condition and hands both to AbilityTargeting to
 * decide which cards the ability reaches. SerializeReference keeps each field's concrete
 * implementation when serialized.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public abstract class AbilityDefinition
{
    [SerializeReference] public IAbilityEffect Effect;
    [SerializeReference] public IAbilityCondition Condition;

    public bool IsTargeted => AbilityTargeting.IsTargeted(Effect);

    public List<CardInstance> ResolveTargets(LevelState state, CardInstance owner, CardInstance origin = null)
        => AbilityTargeting.ResolveDefinition(Effect, Condition, state, owner, origin);

    public List<CardInstance> GetEligibleTargets(LevelState state, CardInstance owner)
    {
        // Untargeted effects have no pool, so nothing counts as eligible here. ResolveTargets is
        // the call that handles them.
        if (Effect is not TargetedAbilityEffect targeted)
            return new();
        return AbilityTargeting.ResolveEligible(
            targeted.TargetPool,
            Effect, Condition, state, owner);
    }
}
