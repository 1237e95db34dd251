/*
 * Discover pool offering every known definition of the given type whose base cost equals Cost
 * exactly. State and owner are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class CostDiscoverPool : IDiscoverPool
{
    public CardType Type;
    public int Cost;

    public IEnumerable<CardDefinition> GetCandidates(LevelState state, CardService cards, CardInstance owner = null)
        => cards.All.Where(c => c.Type == Type && c.BaseCost == Cost);
}
