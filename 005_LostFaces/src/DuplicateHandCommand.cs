/*
 * Adds to the hand a copy of each non-Object card in it, copying the source's definition and
 * state, and stops at the first copy the hand refuses.
 */
using System;
using System.Collections.Generic;




public sealed class DuplicateHandCommand : IGameCommand
{
    public readonly List<CardInstance> Created = new();

    public void Execute(CommandContext ctx)
    {
        // The loop reads a snapshot because AddToHand grows the hand while it runs, so the new
        // copies are never copied in turn.
        var snapshot = new List<CardInstance>(ctx.State.Hand);
        foreach (var source in snapshot)
        {
            if (source.Definition.Type == CardType.Object) continue;

            var copy = CardFactory.CreateInstance(source.Definition, source.State);
            if (!ctx.State.AddToHand(copy)) break;

            Created.Add(copy);
            ctx.Push(new RaiseCardSelfTriggerCommand(copy, SelfTrigger.OnAddedToHand));
        }
    }

    public override string ToString() => $"{GetType().Name} of {Created.Count}";
}
