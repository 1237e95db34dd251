using System.Linq;

/// <summary>
/// Notifies the level that combat has started and raises
/// <see cref="SelfTrigger.OnCombatStart"/> on the board, the enemy passives and the hand.
/// </summary>
public class BeginCombatCommand : IGameCommand
{
    public void Execute(CommandContext ctx)
    {
        ctx.State.NotifyCombatStarted();
        // Board cards and the level's enemy passives first, then the cards in hand.
        ctx.Push(new RaiseBoardSelfTriggerCommand(SelfTrigger.OnCombatStart));
        ctx.Push(new RaiseHandSelfTriggerCommand(SelfTrigger.OnCombatStart));
    }
    
    public override string ToString() => $"{GetType().Name}";
}
