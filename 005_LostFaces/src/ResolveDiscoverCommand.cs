/*
 * Completes a discover choice by adding the cost modifier to the chosen card and putting it in
 * hand, raising OnAddedToHand only when the hand accepts it. A null choice does nothing.
 */
using System.Collections.Generic;


public class ResolveDiscoverCommand : IGameCommand
{
    public CardInstance Chosen { get; }
    public IReadOnlyList<CardInstance> Rejected { get; }
    public CardInstance Owner { get; }

    public int CostMod { get; }

    public ResolveDiscoverCommand(CardInstance chosen, IReadOnlyList<CardInstance> rejected, CardInstance owner, int costMod = 0)
    {
        Chosen = chosen;
        Rejected = rejected;
        Owner = owner;
        CostMod = costMod;
    }

    public void Execute(CommandContext ctx)
    {
        if (Chosen == null) return;
        // Adds to any modifier the card already has: an existing -1 with CostMod -2 gives -3.
        if (CostMod != 0) Chosen.State.CostMod += CostMod;
        if (ctx.State.AddToHand(Chosen))
            ctx.Push(new RaiseCardSelfTriggerCommand(Chosen, SelfTrigger.OnAddedToHand));
    }

    public override string ToString() => GetType().Name + " " + Chosen?.Definition?.DisplayName;
}
