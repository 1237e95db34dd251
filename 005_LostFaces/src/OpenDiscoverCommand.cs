/*
 * Builds a discover offer. It asks the pool for candidate definitions, filters and shuffles them,
 * and creates up to Count instances in Choices without changing game state.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;


public class OpenDiscoverCommand : IGameCommand
{
    public IDiscoverPool Pool { get; }
    public int Count { get; }
    public CardInstance Owner { get; }
    public List<CardInstance> Choices { get; } = new();

    public int CostMod { get; }

    public OpenDiscoverCommand(IDiscoverPool pool, int count, CardInstance owner, int costMod = 0)
    {
        Pool = pool;
        Count = count;
        Owner = owner;
        CostMod = costMod;
    }

    public void Execute(CommandContext ctx)
    {
        if (Pool == null) return;
        // Drops null entries, the ritual_stone definition and the owner's own definition, then
        // removes duplicates, so each choice is a distinct card.
        var candidates = Pool.GetCandidates(ctx.State, ctx.CardService, Owner)
            .Where(d => d != null && d.Id != "ritual_stone" && (Owner == null || d != Owner.Definition))
            .Distinct()
            .ToList();
        candidates.Shuffle();
        // A small pool shrinks the offer: Count 3 with 2 candidates gives 2 choices.
        var count = Mathf.Min(Count, candidates.Count);
        for (var i = 0; i < count; ++i)
            Choices.Add(CardFactory.CreateInstance(candidates[i]));
    }

    public override string ToString() => $"{GetType().Name} {Count} from {Pool?.GetType().Name}";
}
