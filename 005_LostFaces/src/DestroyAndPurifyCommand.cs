/// <summary>
/// Pushes a corruption decrease equal to the target's health at execution time, credited to the
/// source, and then a kill of the target; a target with 4 health lowers corruption by 4.
/// </summary>
public class DestroyAndPurifyCommand : IGameCommand
{
    public CardInstance Target { get; }
    public CardInstance Source { get; }

    public DestroyAndPurifyCommand(CardInstance target, CardInstance source = null)
    {
        Target = target;
        Source = source;
    }

    public void Execute(CommandContext ctx)
    {
        ctx.Push(new ModifyCorruptionCommand(-Target.Health, Source));
        ctx.Push(new CardKillCommand(Target));
    }

    public override string ToString() =>
        GetType().Name + " " + Target.Definition.DisplayName;
}
