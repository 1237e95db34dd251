/*
 * Pools list candidate cards for an ability from LevelState, meaning the board, hand, graveyard,
 * hero and boss, optionally relative to the owner card or an origin card. Most are iterators, so
 * the state is read only when the result is enumerated, and again on every enumeration. HandPool,
 * ExposedAllyPool and LastDeadCardPool build their result as soon as they are called. Pools differ
 * in whether they skip null board entries and dead cards, so each one's filters are spelled out in
 * its loop.
 */
using System.Collections.Generic;
using LostFaces.Utilities;
using UnityEngine;

namespace LostFaces
{
    [System.Serializable]
    public class AdjacentPool : ITargetPool
    {
        public IEnumerable<CardInstance> GetCandidates(LevelState state, CardInstance owner, CardInstance origin = null)
        {
            // Adjacency is measured from the owner, so without one there is nothing to list.
            if (owner == null) yield break;

            foreach (CardInstance card in state.Board)
                if (card != null && card.IsAdjacent(owner))
                    yield return card;
        }
    }

    [System.Serializable]
    public class AllyPool : ITargetPool
    {
        public IEnumerable<CardInstance> GetCandidates(LevelState state, CardInstance owner, CardInstance origin = null)
        {
            foreach (CardInstance card in state.Board)
            {
                if (card == null) continue;
                // Ally means any card not on the enemy side; dead cards are not filtered out here.
                if (card.IsEnemySide()) continue;
                yield return card;
            }
        }
    }

    [System.Serializable]
    public class BoardPool : ITargetPool
    {
        /// <summary>
        /// Each flag removes one category independently; with all three false the whole board is
        /// returned.
        /// </summary>
        public bool ExcludeSelf;
        public bool ExcludeHero;
        public bool ExcludeEnemyMinions;

        public IEnumerable<CardInstance> GetCandidates(LevelState state, CardInstance owner, CardInstance origin = null)
        {
            foreach (CardInstance card in state.Board)
            {
                if (ExcludeSelf && card == owner) continue;
                if (ExcludeHero && card.IsHero()) continue;
                if (ExcludeEnemyMinions && card.IsEnemySide()) continue;
                yield return card;
            }
        }
    }

    [System.Serializable]
    public class BossPool : ITargetPool
    {
        public IEnumerable<CardInstance> GetCandidates(LevelState state, CardInstance owner, CardInstance origin = null)
        {
            CardInstance boss = state.EnemyCard;
            // A dead or missing boss gives an empty result.
            if (boss != null && !boss.IsDead) yield return boss;
        }
    }

    [System.Serializable]
    public class ColumnPool : ITargetPool
    {
        /// <summary>
        /// Defaults to enemy-side cards only; set false to include both sides in the column.
        /// </summary>
        public bool EnemiesOnly = true;

        public IEnumerable<CardInstance> GetCandidates(LevelState state, CardInstance owner, CardInstance origin = null)
        {
            if (state == null || owner == null) yield break;

            // Matches cards whose axial Q equals the owner's LastAimedColumn; cards without a
            // board position are skipped.
            int col = owner.LastAimedColumn;

            foreach (CardInstance card in state.Board)
            {
                if (card == null) continue;
                if (EnemiesOnly && !card.IsEnemySide()) continue;
                if (!card.State.HasBoardPosition) continue;
                if (card.State.BoardHex.Q != col) continue;
                yield return card;
            }
        }
    }

    [System.Serializable]
    public class EnemyPool : ITargetPool
    {
        public bool ExcludeBoss;

        public IEnumerable<CardInstance> GetCandidates(LevelState state, CardInstance owner, CardInstance origin = null)
        {
            foreach (CardInstance card in state.Board)
            {
                if (card == null) continue;
                if (!card.IsEnemySide()) continue;
                if (ExcludeBoss && card == state.EnemyCard) continue;
                yield return card;
            }
        }
    }

    [System.Serializable]
    public class ExposedAllyPool : ITargetPool
    {
        public IEnumerable<CardInstance> GetCandidates(LevelState state, CardInstance owner, CardInstance origin = null)
        {
            // Maps each offset column to its living ally with the smallest offset row.
            var frontBySlot = new Dictionary<int, CardInstance>();

            foreach (CardInstance card in state.Board)
            {
                if (card == null) continue;
                if (card.IsEnemySide()) continue;
                if (card.IsDead) continue;
                if (!card.State.HasBoardPosition) continue;

                Vector2Int offset = HexGrid.AxialToOffset(card.State.BoardHex);
                int col = offset.x;
                int row = offset.y;

                if (frontBySlot.TryGetValue(col, out CardInstance existing))
                {
                    Vector2Int existingOffset = HexGrid.AxialToOffset(existing.State.BoardHex);
                    int existingRow = existingOffset.y;
                    // Keeps the existing card unless the new one has a strictly lower row. For
                    // example, allies at rows 3 then 1 in column 2 leave the row-1 card; on equal
                    // rows the first one seen stays.
                    if (existingRow <= row) continue;
                }

                frontBySlot[col] = card;
            }

            // One card per occupied column, in dictionary order rather than board order.
            return frontBySlot.Values;
        }
    }

    [System.Serializable]
    public class HandPool : ITargetPool
    {
        public bool Exclude0Cost;
        public bool CharactersOnly;

        public IEnumerable<CardInstance> GetCandidates(LevelState state, CardInstance owner, CardInstance origin = null)
        {
            IEnumerable<CardInstance> hand = state.Hand;

            // Filters are lazy and stack; Exclude0Cost drops any card whose cost is not positive,
            // negative costs included.
            if (Exclude0Cost)
                hand = System.Linq.Enumerable.Where(hand, c => c.Cost > 0);

            if (CharactersOnly)
                hand = System.Linq.Enumerable.Where(hand, c => c.Definition != null && c.Definition.Type == CardType.Character);

            return hand;
        }
    }

    [System.Serializable]
    public class HeroPool : ITargetPool
    {
        public IEnumerable<CardInstance> GetCandidates(LevelState state, CardInstance owner, CardInstance origin = null)
        {
            CardInstance hero = state.PlayerCard;
            // A dead or missing hero gives an empty result.
            if (hero != null && !hero.IsDead) yield return hero;
        }
    }

    [System.Serializable]
    public class LastDeadCardPool : ITargetPool
    {
        public IEnumerable<CardInstance> GetCandidates(LevelState state, CardInstance owner = null, CardInstance origin = null)
        {
            // Takes only the final graveyard element; an empty graveyard yields an empty array.
            CardInstance last = System.Linq.Enumerable.LastOrDefault(state.Graveyard);
            if (last == null) return System.Array.Empty<CardInstance>();
            return new[] { last };
        }
    }

    [System.Serializable]
    public class OriginPool : ITargetPool
    {
        public IEnumerable<CardInstance> GetCandidates(LevelState state, CardInstance owner, CardInstance origin = null)
        {
            // Returns whatever origin the caller passed, ignoring owner and state.
            if (origin != null) yield return origin;
        }
    }

    [System.Serializable]
    public class SelfPool : ITargetPool
    {
        public IEnumerable<CardInstance> GetCandidates(LevelState state, CardInstance owner, CardInstance origin = null)
        {
            // Yields just the owner, or nothing when no owner is given.
            if (owner != null) yield return owner;
        }
    }
}
