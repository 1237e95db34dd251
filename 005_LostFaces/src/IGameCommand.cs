/// <summary>
/// A single game action, run against a CommandContext through Execute.
/// </summary>
public interface IGameCommand {
    void Execute(CommandContext ctx);
}
