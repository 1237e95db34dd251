/// <summary>
/// Sets the cost discount of the next spell played from hand.
/// </summary>
public class SetNextSpellDiscountCommand : IGameCommand
{
    public int Amount { get; }

    public SetNextSpellDiscountCommand(int amount) => Amount = amount;

    public void Execute(CommandContext ctx) => ctx.State.NextSpellDiscount = Amount;

    public override string ToString() => $"{GetType().Name} {Amount}";
}
