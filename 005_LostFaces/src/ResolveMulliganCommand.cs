using System.Collections.Generic;
using System;


/// <summary>
/// Adds kept mulligan cards to the hand, draws one replacement per replaced card,
/// then begins combat.
/// </summary>
public class ResolveMulliganCommand : IGameCommand
{
    public IReadOnlyList<CardInstance> Kept { get; }
    public IReadOnlyList<CardInstance> Replaced { get; }

    public ResolveMulliganCommand(IReadOnlyList<CardInstance> kept, IReadOnlyList<CardInstance> replaced)
    {
        Kept = kept;
        Replaced = replaced;
    }

    public void Execute(CommandContext ctx)
    {
        // A kept card the hand refuses is dropped with no trigger.
        foreach (var card in Kept)
            if (ctx.State.AddToHand(card))
                ctx.Push(new RaiseCardSelfTriggerCommand(card, SelfTrigger.OnAddedToHand));
        // Replacements come from a normal draw, so they obey the hand limit and raise draw
        // triggers.
        if (Replaced.Count > 0)
            ctx.Push(new DrawCardsCommand(Replaced.Count));
        // Combat begins after the keeps and the replacement draw are pushed.
        ctx.Push(new BeginCombatCommand());
    }

    public override string ToString() =>
        $"{GetType().Name} kept={Kept.Count} replaced={Replaced.Count}";
}
