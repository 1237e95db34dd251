using System;

// Grants the target its single divine shield. CanTrigger skips an already-shielded or dead target.
[Serializable]
public sealed class ApplyDivineShieldEffect : TargetedAbilityEffect
{
    public override IGameCommand CreateCommandForTarget(LevelState state, CardInstance target = null, CardInstance owner = null)
        => new ApplyDivineShieldCommand(target);

    /// <summary>
    /// A shield already up blocks a second one.
    /// </summary>
    public override bool CanTrigger(LevelState state, CardInstance target = null, CardInstance owner = null)
        => target != null && !target.IsDead && !target.State.DivineShield;
}
