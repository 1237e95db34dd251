using System.Linq;

/// <summary>
/// Notifies the level that combat has started and raises
/// <see cref="SelfTrigger.OnCombatStart"/> on every card on the board.
/// </summary>
public class BeginCombatCommand : IGameCommand
{
    public void Execute(CommandContext ctx)
    {
        ctx.State.NotifyCombatStarted();
        // The board is copied to a list before iterating so triggers that change the board cannot
        // break the loop.
        foreach (CardInstance card in ctx.State.Board.ToList())
        {
            ctx.Push(new RaiseCardSelfTriggerCommand(card, SelfTrigger.OnCombatStart, null, null));
        }
    }
    
    public override string ToString() => $"{GetType().Name}";
}
