/// <summary>
/// Kills a living target outright by pushing a damage command with amount 0 and InfiniteDamage set,
/// credited to the source card. A null or dead target is skipped.
/// </summary>
public class CrosshairStrikeCommand : IGameCommand
{
    public CardInstance Target { get; }
    public CardInstance Source { get; }

    public CrosshairStrikeCommand(CardInstance target, CardInstance source)
    {
        Target = target;
        Source = source;
    }

    public void Execute(CommandContext ctx)
    {
        if (Target == null || Target.IsDead) return;
        ctx.Push(new CardDamageCommand(Target, 0, Source) { InfiniteDamage = true });
    }

    public override string ToString() => GetType().Name + " " + Target?.Definition.DisplayName;
}
