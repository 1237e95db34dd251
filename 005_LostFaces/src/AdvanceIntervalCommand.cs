/// <summary>
/// Pushes a card's interval-ability clocks forward by Seconds through AdvanceIntervals, without
/// firing any ability; a null target does nothing.
/// </summary>
public sealed class AdvanceIntervalCommand : IGameCommand
{
    public CardInstance Target { get; }
    public float Seconds { get; }

    public AdvanceIntervalCommand(CardInstance target, float seconds)
    {
        Target = target;
        Seconds = seconds;
    }

    public void Execute(CommandContext ctx)
    {
        Target?.AdvanceIntervals(Seconds);
    }

    public override string ToString() => $"{GetType().Name} {Target?.Definition.DisplayName} {Seconds}";
}
