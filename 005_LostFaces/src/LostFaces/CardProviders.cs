/*
 * Providers compute the numbers, card definitions and card states that effects consume, from the
 * level state, the target and the owner. Because fields are SerializeReference, providers can be
 * nested in the inspector. ModuloIntProvider and MultiplyIntProvider combine two child providers,
 * and the pool-based providers evaluate an ITargetPool and read its first candidate. Null handling
 * differs by provider: some return 0, null or -1 on missing input, while others dereference state
 * or target directly. Random choices use UnityEngine.Random through the alias.
 */
using System.Linq;
using LostFaces.Utilities;
using UnityEngine;
using Random = UnityEngine.Random;

namespace LostFaces
{
    [System.Serializable]
    public class BaseCardDefinitionProvider : ICardDefinitionProvider
    {
        [SerializeField] private CardDefinition cardDefinition;

        /// <summary>
        /// Returns the assigned asset unchanged, whatever the state, target or owner.
        /// </summary>
        public CardDefinition GetValue(LevelState state, CardInstance target, CardInstance owner) => cardDefinition;
    }

    [System.Serializable]
    public sealed class BoardCountProvider : IIntProvider
    {
        /// <summary>
        /// Missing state or board counts as 0.
        /// </summary>
        public int GetValue(LevelState state, CardInstance target, CardInstance owner) => state?.Board?.Count ?? 0;
    }

    [System.Serializable]
    public class CardDefinitionProvider : ICardDefinitionProvider
    {
        [SerializeReference] private ITargetPool targetPool;

        public CardDefinition GetValue(LevelState state, CardInstance target, CardInstance owner)
        {
            // Reads the first candidate's definition; an empty pool gives null. The target
            // argument is not passed to the pool, only the owner.
            return targetPool.GetCandidates(state, owner).FirstOrDefault()?.Definition;
        }
    }

    [System.Serializable]
    public class CardHealthProvider : IIntProvider
    {
        [SerializeReference] private ITargetPool targetPool;

        public int GetValue(LevelState state, CardInstance target, CardInstance owner)
        {
            // Health of the first candidate, or 0 when the pool is empty.
            return targetPool.GetCandidates(state, owner).FirstOrDefault()?.Health ?? 0;
        }
    }

    [System.Serializable]
    public class CardStateProvider : ICardStateProvider
    {
        [SerializeReference] private ITargetPool targetPool;

        public CardState GetValue(LevelState state, CardInstance owner)
        {
            // Hands back the first candidate's State object itself, or null for an empty pool.
            return targetPool.GetCandidates(state, owner).FirstOrDefault()?.State;
        }
    }

    [System.Serializable]
    public sealed class CardsInHandProvider : IIntProvider
    {
        public int GetValue(LevelState state, CardInstance target, CardInstance owner) => state.Hand.Count;
    }

    [System.Serializable]
    public sealed class ConstantIntProvider : IIntProvider
    {
        [SerializeField] private int value;

        public int GetValue(LevelState state, CardInstance target, CardInstance owner) => value;
    }

    [System.Serializable]
    public sealed class CountOnBoardProvider : IIntProvider
    {
        [SerializeField] private CardDefinition cardDefinition;

        public int GetValue(LevelState state, CardInstance target, CardInstance owner)
        {
            if (state?.Board is null) return 0;
            // Compares by Id string, so distinct assets sharing an Id are counted together; null
            // cards and cards without a definition are skipped.
            return state.Board.Count(c => c != null && c.Definition != null && c.Definition.Id == cardDefinition.Id);
        }
    }

    [System.Serializable]
    public class LastHealAmountProvider : IIntProvider
    {
        public int GetValue(LevelState state, CardInstance target, CardInstance owner) => state.LastHealAmount;
    }

    [System.Serializable]
    public sealed class LastPlayedCardCostProvider : IIntProvider
    {
        /// <summary>
        /// Yields -1 rather than 0 when there is no state.
        /// </summary>
        public int GetValue(LevelState state, CardInstance target, CardInstance owner) => state?.LastPlayedCardCost ?? -1;
    }

    [System.Serializable]
    public sealed class LastSpellCastProvider : ICardDefinitionProvider
    {
        public CardDefinition GetValue(LevelState state, CardInstance target, CardInstance owner) => state.LastSpellCast;
    }

    [System.Serializable]
    public sealed class ManaProvider : IIntProvider
    {
        public int GetValue(LevelState state, CardInstance target, CardInstance owner) => state.Mana;
    }

    [System.Serializable]
    public class MaxManaProvider : IIntProvider
    {
        public int GetValue(LevelState state, CardInstance target, CardInstance owner) => state.MaxMana;
    }

    [System.Serializable]
    public sealed class ModuloIntProvider : IIntProvider
    {
        [SerializeReference] private IIntProvider left;
        [SerializeReference] private IIntProvider right;

        public int GetValue(LevelState state, CardInstance target, CardInstance owner)
        {
            // A missing operand gives 0.
            if (left == null || right == null) return 0;

            int rightValue = right.GetValue(state, target, owner);
            // A zero divisor returns 0 without evaluating left. Otherwise C# % keeps the sign of
            // the left value: 7 % 3 is 1, -7 % 3 is -1.
            if (rightValue == 0) return 0;

            return left.GetValue(state, target, owner) % rightValue;
        }
    }

    [System.Serializable]
    public sealed class MultiplyIntProvider : IIntProvider
    {
        [SerializeReference] private IIntProvider left;
        [SerializeReference] private IIntProvider right;

        public int GetValue(LevelState state, CardInstance target, CardInstance owner)
        {
            if (left == null || right == null) return 0;

            // A missing operand gives 0; otherwise both children are evaluated and multiplied.
            return left.GetValue(state, target, owner) * right.GetValue(state, target, owner);
        }
    }

    [System.Serializable]
    public sealed class OwnerAttackProvider : IIntProvider
    {
        public int GetValue(LevelState state, CardInstance target, CardInstance owner) => owner?.State.Attack ?? 0;
    }

    [System.Serializable]
    public sealed class PoolCountProvider : IIntProvider
    {
        [SerializeReference] private ITargetPool pool;

        public int GetValue(LevelState state, CardInstance target, CardInstance owner)
        {
            if (pool == null || state == null) return 0;
            // Count enumerates the whole pool on every call.
            return pool.GetCandidates(state, owner).Count();
        }
    }

    [System.Serializable]
    public class RandomCardDefinitionProvider : ICardDefinitionProvider
    {
        [SerializeField] private System.Collections.Generic.List<CardDefinition> cardDefinitions = new();
        [SerializeField] private bool requirePlaceable;

        public CardDefinition GetValue(LevelState state, CardInstance target, CardInstance owner)
        {
            if (cardDefinitions == null || cardDefinitions.Count == 0)
                return null;

            var pool = cardDefinitions;
            // Filtering by state.CanSpawn happens only when requested and a state exists; if
            // nothing passes, null is returned.
            if (requirePlaceable && state != null)
            {
                pool = cardDefinitions
                    .Where(d => d != null && state.CanSpawn(d))
                    .ToList();
                if (pool.Count == 0) return null;
            }

            // The int overload of Random.Range excludes the upper bound, so the index stays within
            // 0 to Count - 1.
            return pool[Random.Range(0, pool.Count)];
        }
    }

    [System.Serializable]
    public sealed class TargetDamageProvider : IIntProvider
    {
        /// <summary>
        /// Damage taken by the target, or 0 without one.
        /// </summary>
        public int GetValue(LevelState state, CardInstance target, CardInstance owner) => target?.State.Damages ?? 0;
    }

    [System.Serializable]
    public class TargetDefinitionProvider : ICardDefinitionProvider
    {
        /// <summary>
        /// Requires a target, since its definition is read directly.
        /// </summary>
        public CardDefinition GetValue(LevelState state, CardInstance target, CardInstance owner) => target.Definition;
    }

    [System.Serializable]
    public sealed class TargetHealthProvider : IIntProvider
    {
        public int GetValue(LevelState state, CardInstance target, CardInstance owner) => target?.Health ?? 0;
    }

    [System.Serializable]
    public class TribeRandomCardDefinitionProvider : ICardDefinitionProvider
    {
        [SerializeField] private CardTribe tribe;

        public CardDefinition GetValue(LevelState state, CardInstance target, CardInstance owner)
        {
            // Uniform pick among all known definitions of the configured tribe; none matching
            // gives null.
            var candidates = state.AllCards.Where(c => c.Tribe == tribe).ToList();
            if (candidates.Count == 0) return null;
            return candidates[Random.Range(0, candidates.Count)];
        }
    }

    [System.Serializable]
    public sealed class WoundedAllyCountProvider : IIntProvider
    {
        public int GetValue(LevelState state, CardInstance target, CardInstance owner) =>
            state?.Board?.Count(c => c != null && !c.IsEnemySide() && c.State.Damages > 0) ?? 0;
    }

    [System.Serializable]
    public sealed class WoundedBoardCountProvider : IIntProvider
    {
        /// <summary>
        /// Same damage test as the ally count, but across both sides of the board.
        /// </summary>
        public int GetValue(LevelState state, CardInstance target, CardInstance owner) =>
            state?.Board?.Count(c => c != null && c.State.Damages > 0) ?? 0;
    }
}
