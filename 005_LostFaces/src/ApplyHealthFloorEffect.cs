using System;
using UnityEngine;

// Applies a floor on the target's current health for a while.
[Serializable]
public sealed class ApplyHealthFloorEffect : TargetedAbilityEffect
{
    [SerializeField] private float seconds;

    public override IGameCommand CreateCommandForTarget(LevelState state, CardInstance target = null, CardInstance owner = null)
        => new ApplyHealthFloorCommand(target, seconds);

    /// <summary>
    /// Needs a positive duration and a living target.
    /// </summary>
    public override bool CanTrigger(LevelState state, CardInstance target = null, CardInstance owner = null)
        => target != null && !target.IsDead && seconds > 0f;
}
