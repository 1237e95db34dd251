using System;
using UnityEngine;

[Serializable]
public sealed class SetHealthEffect : TargetedAbilityEffect
{
    [SerializeField] private int value;

    // a slim wrapper that just sets an exact number onto one stat.
    public override IGameCommand CreateCommandForTarget(LevelState state, CardInstance target = null, CardInstance owner = null)
        => new CardStatSetCommand(target, CardStat.Health, value);

    /// <summary>
    /// Zero is rejected, so this cannot set health to 0.
    /// </summary>
    public override bool CanTrigger(LevelState state, CardInstance target = null, CardInstance owner = null)
        => target != null && !target.IsDead && value != 0;
}
