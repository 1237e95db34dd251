/// <summary>
/// Adds a signed delta to one stat of the target card through its Modify method, holding the
/// target, stat and delta for execution and logging.
/// </summary>
public class CardStatModifyCommand : IGameCommand
{
    public CardInstance Target { get; }
    public CardStat Stat { get; }
    public int Modifier { get; }

    public CardStatModifyCommand(CardInstance target, CardStat stat, int modifier)
    {
        Target = target;
        Stat = stat;
        Modifier = modifier;
    }

    public void Execute(CommandContext ctx) => Target.Modify(Stat, Modifier);

    public override string ToString() => $"{GetType().Name} {Target.Definition.DisplayName} {Modifier}";
}
