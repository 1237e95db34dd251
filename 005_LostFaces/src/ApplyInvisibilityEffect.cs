/*
 * Wraps the configured duration into an ApplyInvisibilityCommand for the chosen target.
 */
using System;
using UnityEngine;

// Makes the target invisible for a while.
[Serializable]
public sealed class ApplyInvisibilityEffect : TargetedAbilityEffect
{
    /// <summary>
    /// Zero or negative leaves the effect untriggerable, since CanTrigger demands a positive
    /// duration.
    /// </summary>
    [SerializeField] private float seconds;

    public override IGameCommand CreateCommandForTarget(LevelState state, CardInstance target = null, CardInstance owner = null)
        => new ApplyInvisibilityCommand(target, seconds);

    public override bool CanTrigger(LevelState state, CardInstance target = null, CardInstance owner = null)
        => target != null && !target.IsDead && seconds > 0f;
}
