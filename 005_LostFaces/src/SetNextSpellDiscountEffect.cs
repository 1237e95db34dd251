/*
 * Passes a provider-computed amount to SetNextSpellDiscountCommand. CardAuraService subtracts the
 * state's NextSpellDiscount from each spell's hand bonus.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class SetNextSpellDiscountEffect : IAbilityEffect
{
    [SerializeReference] private IIntProvider amount;

    public IGameCommand CreateCommandForTarget(LevelState state, CardInstance target = null, CardInstance owner = null)
        => new SetNextSpellDiscountCommand(amount?.GetValue(state, target, owner) ?? 0);

    /// <summary>
    /// Only a positive amount fires; a missing provider counts as 0.
    /// </summary>
    public bool CanTrigger(LevelState state, CardInstance target = null, CardInstance owner = null)
        => (amount?.GetValue(state, target, owner) ?? 0) > 0;
}
