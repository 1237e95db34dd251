using System;

// Adds a copy of the target card to the owner's hand. Built on the
// card's definition and inserted at the end of the hand.
[Serializable]
public sealed class CopyTargetToHandEffect : TargetedAbilityEffect
{
    /// <summary>
    /// Copies only the definition; the target's current stats and cost are not carried over.
    /// </summary>
    public override IGameCommand CreateCommandForTarget(LevelState state, CardInstance target = null, CardInstance owner = null)
        => new CardAddToHandCommand(owner, target.Definition, 1, null, HandInsertPosition.End, -1);

    public override bool CanTrigger(LevelState state, CardInstance target = null, CardInstance owner = null)
        => target != null && !target.IsDead && target.Definition != null;
}
