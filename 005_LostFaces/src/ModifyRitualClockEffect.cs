using System;
using UnityEngine;

// advances (negative) or pushes back (positive) the ritual clock by a flat number of seconds.
[Serializable]
public sealed class ModifyRitualClockEffect : IAbilityEffect
{
    [SerializeField] private float amount;

    public IGameCommand CreateCommandForTarget(LevelState state, CardInstance target, CardInstance owner)
        => new ModifyRitualClockCommand(amount);

    /// <summary>
    /// Zero changes nothing, so it does not fire.
    /// </summary>
    public bool CanTrigger(LevelState state, CardInstance target = null, CardInstance source = null)
        => amount != 0f;
}
