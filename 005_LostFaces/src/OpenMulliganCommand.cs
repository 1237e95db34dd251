/*
 * Draws up to Count cards into Offered without placing them in hand, and stops early when the deck
 * returns null; Offered is then what the mulligan keeps or replaces.
 */
using System.Collections.Generic;


public class OpenMulliganCommand : IGameCommand
{
    public int Count { get; }
    public List<CardInstance> Offered { get; } = new();

    public OpenMulliganCommand(int count) => Count = count;

    public void Execute(CommandContext ctx)
    {
        for (var i = 0; i < Count; ++i)
        {
            var card = ctx.State.DrawNextCard();
            if (card == null) break;
            Offered.Add(card);
        }
    }

    public override string ToString() => $"{GetType().Name} {Count}";
}
