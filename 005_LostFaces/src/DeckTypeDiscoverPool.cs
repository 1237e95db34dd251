/*
 * Lazily yields the definitions of deck cards of the given type, in deck order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DeckTypeDiscoverPool : IDiscoverPool
{
    public CardType Type;

    public IEnumerable<CardDefinition> GetCandidates(LevelState state, CardService cards, CardInstance owner = null)
    {
        if (state == null)
            yield break;

        // Each deck copy yields its definition again, so duplicates are not merged.
        foreach (var card in state.Deck)
        {
            if (card.Definition.Type == Type)
                yield return card.Definition;
        }
    }
}
