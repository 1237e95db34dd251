/*
 * Passes when both cards exist and the target is adjacent to the source; any null fails.
 */
using System;

[Serializable]
public sealed class AdjacentCondition : IAbilityCondition
{
    public bool CheckCondition(LevelState state, CardInstance source, CardInstance target)
        => target != null && source != null && target.IsAdjacent(source);
}
