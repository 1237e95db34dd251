/*
 * Sets a living target's cost to a fixed value through CardStatSetCommand, the command
 * RandomizeCostEffect uses with a rolled value.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class SetCostEffect : TargetedAbilityEffect
{
    [SerializeField] private int value;

    public override IGameCommand CreateCommandForTarget(LevelState state, CardInstance target = null, CardInstance owner = null)
        => new CardStatSetCommand(target, CardStat.Cost, value);

    /// <summary>
    /// Eligible even when the cost already equals value.
    /// </summary>
    public override bool CanTrigger(LevelState state, CardInstance target = null, CardInstance owner = null)
        => target != null && !target.IsDead;
}
