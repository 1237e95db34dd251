/*
 * Supplies candidate card definitions from the level state and card service; owner defaults to
 * null.
 */
using System.Collections.Generic;

public interface IDiscoverPool {
    IEnumerable<CardDefinition> GetCandidates(LevelState state, CardService cards, CardInstance owner = null);
}
