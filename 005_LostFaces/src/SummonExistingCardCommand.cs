/// <summary>
/// Puts a card from hand onto the board for free, as a summon; nothing happens when its side has
/// no spawn tile.
/// </summary>
public class SummonExistingCardCommand : IGameCommand
{
    public CardInstance Target { get; }

    public SummonExistingCardCommand(CardInstance target) => Target = target;

    public void Execute(CommandContext ctx)
    {
        if (!ctx.Board.TryChooseSpawnTile(Target, out var hex)) return;
        // Placed first, so the card arrives on the board with its tile set.
        ctx.Board.SetBoardPosition(Target, hex);
        ctx.Push(new CardMoveCommand(Target, Zone.Board));
        ctx.Push(new RaiseCardSelfTriggerCommand(Target, SelfTrigger.OnSummoned));
        ctx.Push(new RaiseReactiveTriggerCommand(ReactiveTrigger.OnOtherCardSummoned, Target));
    }

    public override string ToString() => $"{GetType().Name} {Target.Definition.DisplayName}";
}
