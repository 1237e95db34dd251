/// <summary>
/// Sets the flag that stops mana regeneration; false resumes it.
/// </summary>
public class SetManaRegenSuspendedCommand : IGameCommand
{
    public bool Suspended { get; }

    public SetManaRegenSuspendedCommand(bool suspended) => Suspended = suspended;

    public void Execute(CommandContext ctx) => ctx.State.ManaRegenSuspended = Suspended;

    public override string ToString() => $"{GetType().Name} {Suspended}";
}
