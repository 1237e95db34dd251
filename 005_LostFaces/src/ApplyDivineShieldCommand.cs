/// <summary>
/// Sets the divine-shield flag, which CardDamageCommand consumes to cancel the next positive hit;
/// repeated applications don't stack.
/// </summary>
public sealed class ApplyDivineShieldCommand : IGameCommand
{
    public CardInstance Target { get; }

    public ApplyDivineShieldCommand(CardInstance target)
    {
        Target = target;
    }

    public void Execute(CommandContext ctx)
    {
        Target.State.DivineShield = true;
    }
    
    public override string ToString() => $"{GetType().Name} {Target.Definition.DisplayName}";
}
