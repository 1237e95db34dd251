/*
 * Computes damage per target and owner and passes it, the reward and the owner to a
 * DamageAndRewardCommand. AbilityRunner may delay that command as a travelling hit.
 */
using System;
using UnityEngine;

// Deals an amount to a target, and if that kills it, grants the reward card.
[Serializable]
public class DamageAndRewardOnKillEffect : TargetedAbilityEffect
{
    /// <summary>
    /// A missing provider counts as 0 damage, which makes CanTrigger refuse.
    /// </summary>
    [SerializeReference] private IIntProvider amount;
    [SerializeField] private CardDefinition reward;

    private int Compute(LevelState state, CardInstance target, CardInstance owner)
        => amount?.GetValue(state, target, owner) ?? 0;

    public override IGameCommand CreateCommandForTarget(LevelState state, CardInstance target = null, CardInstance owner = null)
        => new DamageAndRewardCommand(target, Compute(state, target, owner), reward, owner);

    /// <summary>
    /// Any non-zero amount qualifies, including negative ones.
    /// </summary>
    public override bool CanTrigger(LevelState state, CardInstance target = null, CardInstance owner = null)
        => target != null && !target.IsDead && Compute(state, target, owner) != 0;
}
