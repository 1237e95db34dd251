/// <summary>
/// Surprise X-strike: delays the HP hit (<see cref="CrosshairStrikeCommand"/>) by
/// <see cref="DelaySeconds"/> via <see cref="CommandContext.Schedule"/>, bound to
/// <see cref="Target"/>, which silently no-ops if the target is replaced or a new definition is applied
/// before the delay elapses.
/// </summary>
public class BeginCrosshairStrikeCommand : IGameCommand
{
    public CardInstance Target { get; }
    public CardInstance Source { get; }
    public float DelaySeconds { get; }

    public BeginCrosshairStrikeCommand(CardInstance target, CardInstance source, float delaySeconds)
    {
        Target = target;
        Source = source;
        DelaySeconds = delaySeconds;
    }

    public void Execute(CommandContext ctx)
    {
        // A dead or null target schedules nothing at all.
        if (Target == null || Target.IsDead) return;
        ctx.Schedule(new CrosshairStrikeCommand(Target, Source), DelaySeconds, Target);
    }

    public override string ToString() => $"{GetType().Name} -> {Target?.Definition.DisplayName}";
}
