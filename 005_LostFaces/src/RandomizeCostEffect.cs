/*
 * Targeted effect that sets a living card's cost to a fresh random roll each time a command is
 * built.
 */
using System;
using UnityEngine;

// sets the target's cost to a random integer in [min, max].
[Serializable]
public sealed class RandomizeCostEffect : TargetedAbilityEffect
{
    [SerializeField] private int min;
    [SerializeField] private int max;

    /// <summary>
    /// Integer Random.Range excludes its upper bound, hence max + 1. For example, min 1 and max 3
    /// gives 1, 2 or 3.
    /// </summary>
    public override IGameCommand CreateCommandForTarget(LevelState state, CardInstance target = null, CardInstance owner = null)
        => new CardStatSetCommand(target, CardStat.Cost, UnityEngine.Random.Range(min, max + 1));

    public override bool CanTrigger(LevelState state, CardInstance target = null, CardInstance owner = null)
        => target != null && !target.IsDead;
}
