/*
 * Pickers narrow a candidate sequence, usually produced by an ITargetPool, to the cards an effect
 * will act on. Several of them read owner.LastAbilityTarget, so the caller must record the chosen
 * target on the owner before calling Pick. RequiresPlayerInput marks pickers that depend on such a
 * choice. CommitOnPick defaults to true through the interface, and AdjacentPicker,
 * AdjacentToTargetPicker and AllPicker override it to false. Most pickers are lazy iterators, so
 * nothing is read until the result is enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using LostFaces.Utilities;
using UnityEngine;
using Random = System.Random;

namespace LostFaces
{
    public interface ITargetPicker
    {
        IEnumerable<CardInstance> Pick(IEnumerable<CardInstance> pool, LevelState state, CardInstance owner = null);
        bool RequiresPlayerInput { get; }
        /// <summary>
        /// Default interface member: when an implementer declares no CommitOnPick of its own,
        /// reading it through ITargetPicker returns true.
        /// </summary>
        bool CommitOnPick => true;
    }

    [System.Serializable]
    public class AdjacentPicker : ITargetPicker
    {
        public bool RequiresPlayerInput => true;
        public bool CommitOnPick => false;

        public IEnumerable<CardInstance> Pick(IEnumerable<CardInstance> pool, LevelState state, CardInstance owner = null)
        {
            // Splash pattern: the chosen card comes first, then every pool card adjacent to it.
            // With no recorded target the result is empty.
            CardInstance pick = owner?.LastAbilityTarget;
            if (pick == null) yield break;

            // Materialised once because the pool is read twice, once by Contains and once by the
            // loop.
            List<CardInstance> candidates = pool.ToList();
            // A chosen card outside the pool cancels the whole pick, including its neighbours.
            if (!candidates.Contains(pick)) yield break;

            yield return pick;

            foreach (CardInstance c in candidates)
                if (c.IsAdjacent(pick)) yield return c;
        }
    }

    [System.Serializable]
    public class AdjacentToTargetPicker : ITargetPicker
    {
        public bool RequiresPlayerInput => false;
        public bool CommitOnPick => false;

        public IEnumerable<CardInstance> Pick(IEnumerable<CardInstance> pool, LevelState state, CardInstance owner = null)
        {
            CardInstance pick = owner?.LastAbilityTarget;
            if (pick == null) yield break;

            foreach (CardInstance c in pool)
                if (c != pick && c.IsAdjacent(pick)) yield return c;
        }
    }

    [System.Serializable]
    public class AllPicker : ITargetPicker
    {
        public bool RequiresPlayerInput => false;
        public bool CommitOnPick => false;

        public IEnumerable<CardInstance> Pick(IEnumerable<CardInstance> pool, LevelState state, CardInstance owner = null) => pool;
    }

    [System.Serializable]
    public class LowestCostPicker : ITargetPicker
    {
        public bool RequiresPlayerInput => false;

        public IEnumerable<CardInstance> Pick(IEnumerable<CardInstance> pool, LevelState state, CardInstance owner = null)
        {
            // OrderBy is a stable sort, so among equal costs the card that came first in the pool
            // wins. An empty pool yields nothing.
            CardInstance lowest = pool.OrderBy(c => c.Cost).FirstOrDefault();
            if (lowest != null) yield return lowest;
        }
    }

    [System.Serializable]
    public class PlayerPickPicker : ITargetPicker
    {
        public bool RequiresPlayerInput => true;

        public IEnumerable<CardInstance> Pick(IEnumerable<CardInstance> pool, LevelState state, CardInstance owner = null)
        {
            CardInstance target = owner?.LastAbilityTarget;
            if (target == null) yield break;
            // Returns the recorded choice only if it is still among the candidates.
            if (pool.Contains(target)) yield return target;
        }
    }

    [System.Serializable]
    public class RandomManyPicker : ITargetPicker
    {
        /// <summary>
        /// Min(1) only limits the value in the inspector, so Pick checks count &lt;= 0 again at run
        /// time.
        /// </summary>
        [SerializeField, Min(1)] private int count = 1;

        public bool RequiresPlayerInput => false;

        public IEnumerable<CardInstance> Pick(IEnumerable<CardInstance> pool, LevelState state, CardInstance owner = null)
        {
            List<CardInstance> list = pool.ToList();
            if (list.Count == 0 || count <= 0) yield break;

            // Shuffles the local copy made by ToList, then takes a prefix of it.
            list.Shuffle();
            // Caps at the pool size: count 3 with 2 candidates yields both; an empty pool yields
            // nothing.
            int take = Mathf.Min(count, list.Count);
            for (int i = 0; i < take; i++)
                yield return list[i];
        }
    }
}
