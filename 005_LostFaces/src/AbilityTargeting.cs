/*
 * Decides which cards an ability applies to. A pool supplies candidates, a picker narrows them,
 * and FilterEligible drops dead, invisible and object cards and any that fail the condition or the
 * effect's CanTrigger. Targeted effects go through Resolve. Untargeted ones yield a single null
 * entry, meaning fire once with no target, or an empty list, meaning don't fire. ResolveEligible
 * skips the picker and returns every candidate that passes the filter.
 */
using System.Collections.Generic;
using System.Linq;

public static class AbilityTargeting
{
    /// <summary>
    /// Fallback when a targeted effect sets no picker.
    /// </summary>
    private static readonly ITargetPicker DefaultPicker = new AllPicker();

    public static List<CardInstance> Resolve(
        ITargetPool pool,
        ITargetPicker picker,
        IAbilityEffect effect,
        IAbilityCondition condition,
        LevelState state,
        CardInstance owner = null,
        CardInstance origin = null,
        IReadOnlyList<CardInstance> committed = null)
    {
        var result = new List<CardInstance>();
        if (pool == null)
            return result;

        IEnumerable<CardInstance> source = pool.GetCandidates(state, owner, origin);
        if (source == null)
            return result;

        var p = picker ?? DefaultPicker;
        IEnumerable<CardInstance> chosen;
        // With a picker that commits on pick, previously committed targets are replayed instead of
        // picking again, kept only if still in the current pool. For example, committed [A, B]
        // with pool {B, C} gives [B] before filtering.
        if (committed != null && p.CommitOnPick)
        {
            // A set makes each membership test constant time.
            var poolSet = new HashSet<CardInstance>(source);
            chosen = committed.Where(c => c != null && poolSet.Contains(c));
        }
        else
        {
            chosen = p.Pick(source, state, owner);
        }
        return FilterEligible(chosen, effect, condition, state, owner, origin);
    }

    public static bool IsTargeted(IAbilityEffect effect) => effect is TargetedAbilityEffect;

    public static List<CardInstance> ResolveDefinition(
        IAbilityEffect effect,
        IAbilityCondition condition,
        LevelState state,
        CardInstance owner = null,
        CardInstance origin = null,
        IReadOnlyList<CardInstance> committed = null)
    {
        if (effect is TargetedAbilityEffect targeted)
            return Resolve(targeted.TargetPool, targeted.TargetPicker, effect, condition, state, owner, origin, committed);

        // untargeted or passive
        if (effect == null)
            return new List<CardInstance>();

        // With no candidate, the condition is checked against the origin card as target.
        if (condition != null && !condition.CheckCondition(state, owner, origin))
            return new List<CardInstance>();
        
        // CanTrigger is asked with a null target since there is none.
        if (!effect.CanTrigger(state, null, owner))
            return new List<CardInstance>();

        // One null entry tells callers to run the effect once without a target.
        return new List<CardInstance>{ null };
    }

    public static List<CardInstance> ResolveEligible(
        ITargetPool pool,
        IAbilityEffect effect,
        IAbilityCondition condition,
        LevelState state,
        CardInstance owner = null,
        CardInstance origin = null)
    {
        if (pool == null)
            return new List<CardInstance>();

        IEnumerable<CardInstance> sequence = pool.GetCandidates(state, owner, origin);
        if (sequence != null)
            return FilterEligible(sequence, effect, condition, state, owner, origin);

        return new List<CardInstance>();
    }

    private static List<CardInstance> FilterEligible(
        IEnumerable<CardInstance> sequence,
        IAbilityEffect effect,
        IAbilityCondition condition,
        LevelState state,
        CardInstance owner,
        CardInstance origin = null)
    {
        var eligible = new List<CardInstance>();
        foreach (var card in sequence)
        {
            if (card == null)
                continue;
            // A dead card stays eligible only when it is the origin.
            if (card.IsDead && card != origin)
                continue;
            // An invisible card can be chosen only when it is the owner itself.
            if (card.IsInvisible && card != owner)
                continue;
            if (card.Definition.Type == CardType.Object)
                continue;
            // The condition sees the owner as source and the candidate as target.
            if (condition != null && !condition.CheckCondition(state, owner, card))
                continue;
            if (effect != null && !effect.CanTrigger(state, card, owner))
                continue;
            eligible.Add(card);
        }
        return eligible;
    }
}
