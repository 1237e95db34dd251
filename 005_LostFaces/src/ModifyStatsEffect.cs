/*
 * Applies a provider-computed change to one chosen stat of a living target through a
 * CardStatModifyCommand.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class ModifyStatsEffect : TargetedAbilityEffect
{
    [SerializeField] private CardStat stat;
    [SerializeReference] private IIntProvider amount;

    private int Compute(LevelState state, CardInstance target, CardInstance owner)
        => amount?.GetValue(state, target, owner) ?? 0;

    public override IGameCommand CreateCommandForTarget(LevelState state, CardInstance target = null, CardInstance owner = null)
        => new CardStatModifyCommand(target, stat, Compute(state, target, owner));

    /// <summary>
    /// A zero change is skipped; negative values are let through.
    /// </summary>
    public override bool CanTrigger(LevelState state, CardInstance target = null, CardInstance owner = null)
        => target != null && !target.IsDead && Compute(state, target, owner) != 0;
}
