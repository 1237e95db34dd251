/*
 * Win condition that slips fragment cards into the player's draws and wins when enough of them
 * reach the graveyard. OnLevelStart builds the pending fragments, and OnCombatStart arms the
 * countdown. Each draw then goes through InterceptDraw, which counts down a random gap and hands
 * out the next fragment. IsMet compares graveyard matches against FragmentCount. Progress is kept
 * in the level's FragmentWinConditionState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class CollectFragmentsWinCondition : WinCondition
{
    [Min(1)] public int FragmentCount = 5;
    public CardDefinition FragmentCard;

    public int Total => FragmentCard != null ? FragmentCount : 0;

    public int CollectedCount(IReadOnlyList<CardInstance> graveyard)
    {
        if (FragmentCard == null) return 0;
        return graveyard.Count(c => c.Definition == FragmentCard);
    }

    public override WinConditionState CreateState() => new FragmentWinConditionState();

    public override void OnLevelStart(LevelState level)
    {
        FragmentWinConditionState state = State(level);
        if (state == null || FragmentCard == null) return;
        // Fragments get base costs 1 to FragmentCount in order, so with 5 they arrive costing 1,
        // 2, 3, 4, 5.
        state.Pending = Enumerable.Range(1, FragmentCount)
            .Select(cost =>
            {
                CardInstance fragment = CardFactory.CreateInstance(FragmentCard, null);
                fragment.State.BaseCost = cost;
                return fragment;
            })
            .ToList();
        state.DrawsUntilFragment = NextGap();
        state.Armed = false;
    }

    public override void OnCombatStart(LevelState level)
    {
        FragmentWinConditionState state = State(level);
        if (state != null) state.Armed = true;
    }

    public override CardInstance InterceptDraw(LevelState level)
    {
        FragmentWinConditionState state = State(level);
        if (state == null || !state.Armed || state.Pending.Count == 0) return null;

        bool deckEmpty = level.Deck.Count == 0;
        // Each intercepted draw spends one step of the gap. An empty deck releases the fragment at
        // once, whatever the countdown says. Returning null leaves the normal draw to happen.
        if (--state.DrawsUntilFragment > 0 && !deckEmpty) return null;

        CardInstance fragment = state.Pending[0];
        state.Pending.RemoveAt(0);
        state.DrawsUntilFragment = NextGap();
        return fragment;
    }

    public override bool IsMet(LevelState level)
    {
        return Total > 0 && CollectedCount(level.Graveyard) >= Total;
    }

    /// <summary>
    /// Unity's int Range excludes the max, so gaps run 5 to 8 draws.
    /// </summary>
    private static int NextGap() => UnityEngine.Random.Range(5, 9);
    private static FragmentWinConditionState State(LevelState level) => level.WinConditionState as FragmentWinConditionState;
}

public class FragmentWinConditionState : WinConditionState
{
    public int DrawsUntilFragment { get; set; }
    public bool Armed { get; set; }
    public List<CardInstance> Pending { get; set; } = new();
}
