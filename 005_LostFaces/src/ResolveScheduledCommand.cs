/// <summary>
/// Deferred leaf effect: runs the inner command, then a death sweep resolves
/// whatever the effect killed.
/// </summary>
public class ResolveScheduledCommand : IGameCommand
{
    public IGameCommand Inner { get; }

    public ResolveScheduledCommand(IGameCommand inner) => Inner = inner;

    public void Execute(CommandContext ctx)
    {
        // The sweep is pushed after the inner command.
        ctx.Push(Inner);
        ctx.Push(new ResolveDeathsCommand());
    }

    public override string ToString() => $"{GetType().Name} [{Inner}]";
}
