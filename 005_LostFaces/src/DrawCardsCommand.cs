/// <summary>
/// Draws up to Count cards, pushing a move to hand and an OnCardDrawn trigger for each. It stops
/// when the deck returns null or when the hand size plus the i draws already pushed reaches
/// MaxHandSize, so with a max of 7 and 5 in hand only 2 cards are drawn. A max of zero or less sets
/// no limit.
/// </summary>
public class DrawCardsCommand : IGameCommand
{
    public int Count { get; }

    public DrawCardsCommand(int count) => Count = count;

    public void Execute(CommandContext ctx)
    {
        var max = ctx.State.Config.MaxHandSize;
        for (var i = 0; i < Count; ++i)
        {
            if (max > 0 && ctx.State.Hand.Count + i >= max) break;
            var card = ctx.State.DrawNextCard();
            if (card == null) break;
            ctx.Push(new CardMoveCommand(card, Zone.Hand));
            ctx.Push(new RaiseReactiveTriggerCommand(ReactiveTrigger.OnCardDrawn, card));
        }
    }

    public override string ToString() => $"{GetType().Name} {Count}";
}
