using System;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class DiscoverEffect : IAbilityEffect
{
    [SerializeReference] public IDiscoverPool Pool;
    /// <summary>
    /// Number of choices offered, at least 1.
    /// </summary>
    [Min(1)] public int Count = 3;
    // Cost modifier applied to the cards added to the hand on a pick — forwarded to
    // OpenDiscoverCommand.
    public int CostMod;

    public IGameCommand CreateCommandForTarget(LevelState state, CardInstance target = null, CardInstance owner = null)
        => new OpenDiscoverCommand(Pool, Count, owner, CostMod);

    /// <summary>
    /// Blocks when the hand is full; a MaxHandSize of 0 or less means no limit.
    /// </summary>
    public bool CanTrigger(LevelState state, CardInstance target = null, CardInstance owner = null) {
        if (Pool == null) return false;
        
        // Check how full the hand is
        if (state.Config != null && state.Config.MaxHandSize > 0 && state.Hand.Count >= state.Config.MaxHandSize)
            return false;

        return true;
    }
}
