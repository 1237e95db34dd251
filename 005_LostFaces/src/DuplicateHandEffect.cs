using System;

// Copies every card in the player's hand. CanTrigger blocks the empty hand.
[Serializable]
public sealed class DuplicateHandEffect : IAbilityEffect
{
    public IGameCommand CreateCommandForTarget(LevelState state, CardInstance target = null, CardInstance owner = null)
        => new DuplicateHandCommand();

    /// <summary>
    /// An empty hand has nothing to copy.
    /// </summary>
    public bool CanTrigger(LevelState state, CardInstance target = null, CardInstance owner = null)
        => state.Hand.Count > 0;
}
