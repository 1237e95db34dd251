/// <summary>
/// Marks the target dead by setting its state flag without moving it; ResolveDeathsCommand later
/// moves flagged board cards to the graveyard.
/// </summary>
public class CardKillCommand : IGameCommand
{
    public CardInstance Target { get; }

    public CardKillCommand(CardInstance target) => Target = target;

    public void Execute(CommandContext ctx) => Target.State.IsDead = true;

    public override string ToString() => GetType().Name + " " + Target.Definition.DisplayName;
}
