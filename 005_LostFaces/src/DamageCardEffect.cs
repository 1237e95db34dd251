/*
 * Targeted damage: the provider gives an amount per target, wrapped in a CardDamageCommand naming
 * the owner. AbilityRunner may delay it as a projectile.
 */
using System;
using UnityEngine;

[Serializable]
public class DamageCardEffect : TargetedAbilityEffect
{
    [SerializeReference] private IIntProvider amount;

    private int Compute(LevelState state, CardInstance target, CardInstance owner)
        => amount?.GetValue(state, target, owner) ?? 0;

    public override IGameCommand CreateCommandForTarget(LevelState state, CardInstance target = null, CardInstance owner = null)
        => new CardDamageCommand(target, Compute(state, target, owner), owner);

    /// <summary>
    /// Any non-zero amount passes, negatives included. A null provider yields 0 and blocks it.
    /// </summary>
    public override bool CanTrigger(LevelState state, CardInstance target = null, CardInstance owner = null)
        => target != null && !target.IsDead && Compute(state, target, owner) != 0;
}
