using System.Collections.Generic;

/// <summary>
/// Generic command that adds N copies of any card definition to
/// the player's hand. <see cref="Copies"/> = 1 for
/// the trapdoor's one-card payout.
///
/// Fires ("OnAddedToHand") for each copy it actually adds.
/// </summary>
public class CardAddToHandCommand : IGameCommand
{
    public CardInstance Owner { get; }
    public CardDefinition CardDefinition { get; }
    public CardState CopyStateFrom { get; }
    public int Copies { get; }
    public HandInsertPosition InsertPosition { get; }
    public int SetCost { get; }

    public readonly List<CardInstance> Summoned = new();
    public readonly List<int> SummonedIndices = new();
    
    public CardAddToHandCommand(CardInstance owner, CardDefinition cardDefinition, int copies, CardState copyStateFrom = null, HandInsertPosition insertPosition = HandInsertPosition.End, int setCost = -1)
    {
        Owner = owner;
        CardDefinition = cardDefinition;
        Copies = copies;
        CopyStateFrom = copyStateFrom;
        InsertPosition = insertPosition;
        SetCost = setCost;
    }

    public void Execute(CommandContext ctx)
    {
        // Zero or negative copies, or a null definition, add nothing and raise no triggers.
        if (Copies <= 0 || CardDefinition == null) return;

        int baseIndex = ResolveBaseIndex(ctx.State.Hand.Count);

        for (int i = 0; i < Copies; i++)
        {
            CardInstance copy = CardFactory.CreateInstance(CardDefinition, CopyStateFrom);
            // A negative SetCost keeps the card's own cost; zero or more replaces base cost and
            // clears the cost modifier.
            if (SetCost >= 0)
            {
                copy.Set(CardStat.Cost, SetCost);
            }
            // Copies fill consecutive slots from the base index: Start with three copies uses 0, 1
            // and 2; End appends each.
            int insertAt = baseIndex < 0 ? -1 : baseIndex + i;
            bool added = ctx.State.AddToHand(copy, insertAt);

            // Hand already full. Stop early, no point trying further copies.
            if (!added) break;
            
            Summoned.Add(copy);
            SummonedIndices.Add(insertAt);
            ctx.Push(new RaiseCardSelfTriggerCommand(copy, SelfTrigger.OnAddedToHand, null, null));
        }
    }

    /// <summary>
    /// The zone's starting index (not the per-copy index): always resolved against the
    /// live hand count so a Middle copy gets the midpoint, not a stale -1
    /// that'd trust a wrong end-append. -1 for <see cref="HandInsertPosition.End"/>
    /// (append).
    /// </summary>
    private int ResolveBaseIndex(int handCount)
    {
        return InsertPosition switch
        {
            HandInsertPosition.Start => 0,
            HandInsertPosition.Middle => handCount / 2,
            _ => -1,
        };
    }

    public override string ToString() => $"{GetType().Name} of {Copies} {CardDefinition?.DisplayName}";
}
