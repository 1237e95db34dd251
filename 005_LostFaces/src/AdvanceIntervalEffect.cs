using System;
using UnityEngine;

// pulls a card's next hit/heal earlier (negative seconds) or pushes it back (positive), without clearing any accumulated progress.
[Serializable]
public sealed class AdvanceIntervalEffect : TargetedAbilityEffect
{
    [SerializeField] private float seconds = 1f;

    public override IGameCommand CreateCommandForTarget(LevelState state, CardInstance target = null, CardInstance owner = null)
        => new AdvanceIntervalCommand(target, seconds);

    /// <summary>
    /// Zero seconds would change nothing, so it does not fire.
    /// </summary>
    public override bool CanTrigger(LevelState state, CardInstance target = null, CardInstance owner = null)
        => target != null && !target.IsDead && seconds != 0f;
}
