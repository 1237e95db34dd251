/// <summary>
/// Overwrites one stat of the target card with a fixed value through its Set method, where the
/// modify command adds a delta instead.
/// </summary>
public class CardStatSetCommand : IGameCommand
{
    public CardInstance Target { get; }
    public CardStat Stat { get; }
    public int Value { get; }

    public CardStatSetCommand(CardInstance target, CardStat stat, int value)
    {
        Target = target;
        Stat = stat;
        Value = value;
    }

    public void Execute(CommandContext ctx) => Target.Set(Stat, Value);

    public override string ToString() => $"{GetType().Name} {Target.Definition.DisplayName} {Value}";
}
