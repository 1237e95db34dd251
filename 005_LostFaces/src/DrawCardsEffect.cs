/*
 * Untargeted effect that draws as many cards as the provider yields, evaluated with target and
 * owner.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class DrawCardsEffect : IAbilityEffect
{
    [SerializeReference] private IIntProvider amount;

    public IGameCommand CreateCommandForTarget(LevelState state, CardInstance target = null, CardInstance owner = null)
        => new DrawCardsCommand(amount?.GetValue(state, target, owner) ?? 0);

    /// <summary>
    /// Zero, negative or a missing provider stops the draw before any command is built.
    /// </summary>
    public bool CanTrigger(LevelState state, CardInstance target = null, CardInstance owner = null)
        => (amount?.GetValue(state, target, owner) ?? 0) > 0;
}
