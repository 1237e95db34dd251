/*
 * Discover pool offering every definition in the card service whose tribe matches the configured
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class TribeDiscoverPool : IDiscoverPool
{
    public CardTribe Tribe;

    public IEnumerable<CardDefinition> GetCandidates(LevelState state, CardService cards, CardInstance owner = null)
        => cards.All.Where(c => c.Tribe == Tribe);
}
