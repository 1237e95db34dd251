using System.Linq;

/// <summary>
/// Notifies the level that combat has started and raises
/// <see cref="SelfTrigger.OnCombatStart"/> on the board and the enemy passives.
/// </summary>
public class BeginCombatCommand : IGameCommand
{
    public void Execute(CommandContext ctx)
    {
        ctx.State.NotifyCombatStarted();
        ctx.Push(new RaiseBoardSelfTriggerCommand(SelfTrigger.OnCombatStart));
    }
    
    public override string ToString() => $"{GetType().Name}";
}
