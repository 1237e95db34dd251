/*
 * Builds a DestroyAndPurifyCommand naming the owner. AbilityRunner delays it as a travelling hit
 * when a non-spell owner targets another card.
 */
using System;

// Destroys the target and purifies it.
[Serializable]
public class DestroyAndPurifyEffect : TargetedAbilityEffect
{
    public override IGameCommand CreateCommandForTarget(LevelState state, CardInstance target = null, CardInstance owner = null)
        => new DestroyAndPurifyCommand(target, owner);

    /// <summary>
    /// Only a living target qualifies.
    /// </summary>
    public override bool CanTrigger(LevelState state, CardInstance target = null, CardInstance owner = null)
        => target != null && !target.IsDead;
}
