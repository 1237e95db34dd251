/*
 * Ability effects turn a target and its owner into an IGameCommand, and CanTrigger decides whether
 * an effect may fire at all. Summoning builds a command for a definition at new board indices.
 * Summoning from hand wraps an existing card. Transforming picks a model card, either a fixed
 * definition or a random pool candidate. Triggering re-raises a SelfTrigger on a living target.
 * The command is only created here; applying it is left to the command. The targeted effects
 * inherit their pool and picker from TargetedAbilityEffect.
 */
using System.Linq;
using LostFaces.Utilities;
using UnityEngine;

namespace LostFaces
{
    [System.Serializable]
    public class SummonCardEffect : IAbilityEffect
    {
        [SerializeReference] private ICardDefinitionProvider cardDefinitionProvider;
        [SerializeReference] private ICardStateProvider copyStateFrom;
        [SerializeField] private int copies;

        public IGameCommand CreateCommandForTarget(LevelState state, CardInstance target, CardInstance owner)
        {
            CardDefinition def = cardDefinitionProvider.GetValue(state, target, owner);
            // Optional: with no copyStateFrom configured the command receives a null model.
            CardState model = copyStateFrom?.GetValue(state, owner);

            // Negative copies are clamped to zero, which gives an empty index array.
            int current = Mathf.Max(0, copies);
            int[] indices = new int[current];
            // Indices continue past the current board size: a board of 5 with copies 3 gives
            // indices 5, 6 and 7.
            for (int i = 0; i < current; i++)
                indices[i] = state.Board.Count + i;

            return new CardSummonCommand(def, indices, model);
        }

        public bool CanTrigger(LevelState state, CardInstance target = null, CardInstance source = null) => true;
    }

    [System.Serializable]
    public sealed class SummonFromHandEffect : TargetedAbilityEffect
    {
        public override IGameCommand CreateCommandForTarget(LevelState state, CardInstance target = null, CardInstance owner = null)
        {
            // No target means no command; null is returned instead.
            if (target == null) return null;
            return new SummonExistingCardCommand(target);
        }

        /// <summary>
        /// Fires for any target that has a definition; a null target returns false.
        /// </summary>
        public override bool CanTrigger(LevelState state, CardInstance target = null, CardInstance owner = null) =>
            target?.Definition != null;
    }

    [System.Serializable]
    public class TransformCardEffect : TargetedAbilityEffect
    {
        [SerializeReference] private ICardDefinitionProvider cardDefinitionProvider;
        [SerializeReference] private ITargetPool modelPool;

        public override IGameCommand CreateCommandForTarget(LevelState state, CardInstance target = null, CardInstance owner = null)
        {
            // The provider is optional; when it is absent or yields null, a random candidate from
            // modelPool is used as the model.
            CardDefinition forced = cardDefinitionProvider?.GetValue(state, target, owner);
            CardInstance model = forced != null
                ? new CardInstance(forced)
                : modelPool.GetCandidates(state, null).RandomItem();

            return new CardTransformCommand(target, model);
        }

        public override bool CanTrigger(LevelState state, CardInstance target = null, CardInstance owner = null)
        {
            // Mirrors the model choice in CreateCommandForTarget: true when a forced definition
            // exists, otherwise only if modelPool has at least one candidate.
            if (cardDefinitionProvider?.GetValue(state, target, owner) != null) return true;
            return modelPool.GetCandidates(state, null).Any();
        }
    }

    [System.Serializable]
    public class TriggerCardAbilityEffect : TargetedAbilityEffect
    {
        [SerializeField] private SelfTrigger trigger;

        public override IGameCommand CreateCommandForTarget(LevelState state, CardInstance target = null, CardInstance owner = null)
        {
            return new RaiseCardSelfTriggerCommand(target, trigger);
        }

        public override bool CanTrigger(LevelState state, CardInstance target = null, CardInstance owner = null)
        {
            // Dead or missing targets cannot be re-triggered.
            return target != null && !target.IsDead;
        }
    }
}
