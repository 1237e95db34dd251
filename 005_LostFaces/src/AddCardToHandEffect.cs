using System;
using UnityEngine;

[Serializable]
public class AddCardToHandEffect : IAbilityEffect
{
    [SerializeReference] private ICardDefinitionProvider cardDefinitionProvider;
    [SerializeReference] private ICardStateProvider copyStateFrom;
    [SerializeField] private int copies;
    [SerializeField] private HandInsertPosition insertPosition;
    // Override of the new copies' cost: when >= 0 the copy takes on this value, bypassing its
    // definition. -1 (default) keeps the definition's base cost.
    [SerializeField] private int setCost = -1;

    public IGameCommand CreateCommandForTarget(LevelState state, CardInstance target = null, CardInstance owner = null)
    {
        // The provider must be set; it is called without a null check.
        CardDefinition definition = cardDefinitionProvider.GetValue(state, target, owner);
        CardState copyState = copyStateFrom?.GetValue(state, owner);
        return new CardAddToHandCommand(owner, definition, copies, copyState, insertPosition, setCost);
    }

    /// <summary>
    /// Fires with no target or any non-hero target.
    /// </summary>
    public bool CanTrigger(LevelState state, CardInstance target = null, CardInstance owner = null) => target?.IsHero() != true;
}
