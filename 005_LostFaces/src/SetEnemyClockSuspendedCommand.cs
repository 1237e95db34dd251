/// <summary>
/// Sets the flag that freezes the enemy clock (enemy intervals, corruption ticks and summons);
/// false resumes it.
/// </summary>
public class SetEnemyClockSuspendedCommand : IGameCommand
{
    public bool Suspended { get; }

    public SetEnemyClockSuspendedCommand(bool suspended) => Suspended = suspended;

    public void Execute(CommandContext ctx) => ctx.State.EnemyClockSuspended = Suspended;

    public override string ToString() => $"{GetType().Name} {Suspended}";
}
