/*
 * Supplies candidate target cards; owner and origin both default to null.
 */
using System.Collections.Generic;

public interface ITargetPool {
    IEnumerable<CardInstance> GetCandidates(LevelState state, CardInstance owner = null, CardInstance origin = null);
}
