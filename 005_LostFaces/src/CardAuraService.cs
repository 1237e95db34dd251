/*
 * Recomputes hand cost modifiers from auras. For each hand card it derives an optional absolute
 * cost override from the card's own aura, plus an additive bonus from neighbouring cards'
 * adjacency auras. It then writes both into the card's state. Spells also have the pending
 * next-spell discount taken off that bonus.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CardAuraService
{
    // recomputes each hand card's aura cost override and its adjacency cost bonus.
    public void ProcessAuras(LevelState state)
    {
        for (int i = 0; i < state.Hand.Count; i++)
        {
            CardInstance card = state.Hand[i];

            int? auraCost = CalculateAuraCost(card, state);
            int handAdjacencyBonus = CalculateHandAdjacencyBonus(state.Hand, i);

            // For example, a spell between two cards with Bonus 1 and a discount of 3 ends with a
            // bonus of -1.
            if (card.Definition.Type == CardType.Spell)
                handAdjacencyBonus -= state.NextSpellDiscount;

            // Writes only on change, and always sets both fields together.
            if (auraCost != card.State.AuraCostOverride || handAdjacencyBonus != card.State.HandAuraCostBonus)
            {
                card.State.AuraCostOverride = auraCost;
                card.State.HandAuraCostBonus = handAdjacencyBonus;
            }
        }
    }

    private static int CalculateHandAdjacencyBonus(IReadOnlyList<CardInstance> hand, int index)
    {
        int bonus = 0;
        // Only immediate neighbours count: index 0 has no left one and the last card no right one.
        if (index > 0 && hand[index - 1].Definition.Aura is AdjacentHandCostAura left)
            bonus += left.Bonus;
        if (index < hand.Count - 1 && hand[index + 1].Definition.Aura is AdjacentHandCostAura right)
            bonus += right.Bonus;
        return bonus;
    }

    private static int? CalculateAuraCost(CardInstance card, LevelState state)
    {
        // Aura types are tested in this order and the first match decides. A current-mana aura
        // sets the cost to present mana.
        if (card.Definition.Aura is CurrentManaCostAura)
            return state.Mana;

        if (card.Definition.Aura is HandSizeCostAura handSize)
        {
            // For example, a hand of 5 with PerCard 2 and base cost 7, mod 0, gives max(0, 7 -
            // 2*4) = 0.
            int size = Math.Max(0, state.Hand.Count - 1); // excludes itself
            int baseCost = Math.Max(card.State.BaseCost + card.State.CostMod, 0);
            return Math.Max(0, baseCost - handSize.PerCard * size);
        }

        if (card.Definition.Aura is HeroMissingHealthCostAura hero)
        {
            // Missing health is the hero's Damages, or 0 without a player card.
            int missing = state.PlayerCard?.State.Damages ?? 0;
            int baseCost = Math.Max(card.State.BaseCost + card.State.CostMod, 0);
            return Math.Max(0, baseCost - hero.PerHealth * missing);
        }

        // null means no override is applied.
        if (card.Definition.Aura is not CostAura aura)
            return null;

        // no condition set -> no override
        if (aura.When == null)
            return null;

        if (!aura.When.CheckCondition(state, card, null))
            return null;

        return aura.Cost;
    }
}
