/// <summary>
/// Sets the shared flag that suspends or resumes ally intervals to the given value; setting the
/// value it already holds changes nothing.
/// </summary>
public class SetAllyIntervalsSuspendedCommand : IGameCommand
{
    public bool Suspended { get; }

    public SetAllyIntervalsSuspendedCommand(bool suspended) => Suspended = suspended;

    public void Execute(CommandContext ctx) => ctx.State.AllyIntervalsSuspended = Suspended;

    public override string ToString() => $"{GetType().Name} {Suspended}";
}
