/*
 * Targeted heal whose amount the provider computes per target and owner. It is wrapped in a
 * CardHealCommand that does not carry the healer.
 */
using System;
using UnityEngine;

[Serializable]
public class HealCardEffect : TargetedAbilityEffect
{
    [SerializeReference] private IIntProvider amount;

    private int Compute(LevelState state, CardInstance target, CardInstance owner)
        => amount?.GetValue(state, target, owner) ?? 0;

    public override IGameCommand CreateCommandForTarget(LevelState state, CardInstance target = null, CardInstance owner = null)
        => new CardHealCommand(target, Compute(state, target, owner));

    /// <summary>
    /// Unlike damage, only a strictly positive heal qualifies; a null provider gives 0.
    /// </summary>
    public override bool CanTrigger(LevelState state, CardInstance target = null, CardInstance owner = null)
        => target != null && !target.IsDead && Compute(state, target, owner) > 0;
}
