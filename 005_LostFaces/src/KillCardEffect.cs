/*
 * Issues a CardKillCommand against a living target. It never travels, since AbilityRunner delays
 * only damage-type and corruption commands.
 */
using System;

[Serializable]
public class KillCardEffect : TargetedAbilityEffect
{
    public override IGameCommand CreateCommandForTarget(LevelState state, CardInstance target = null, CardInstance owner = null)
        => new CardKillCommand(target);

    public override bool CanTrigger(LevelState state, CardInstance target = null, CardInstance owner = null)
        => target != null && !target.IsDead;
}
