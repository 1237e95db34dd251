using System;
using UnityEngine;

// Marks the target; the strike on it resolves after a delay.
[Serializable]
public sealed class CrosshairStrikeEffect : TargetedAbilityEffect
{
    /// <summary>
    /// Never negative; at 0 the strike still goes through the mark command.
    /// </summary>
    [SerializeField, Min(0f)] private float delaySeconds = 6f;

    public override IGameCommand CreateCommandForTarget(LevelState state, CardInstance target = null, CardInstance owner = null)
        => new BeginCrosshairStrikeCommand(target, owner, delaySeconds);

    public override bool CanTrigger(LevelState state, CardInstance target = null, CardInstance owner = null)
        => target != null && !target.IsDead;
}
