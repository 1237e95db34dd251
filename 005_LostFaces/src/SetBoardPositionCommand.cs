/// <summary>
/// Places a card on a hex of its board side.
/// </summary>
public class SetBoardPositionCommand : IGameCommand
{
    public CardInstance Card { get; }
    public Hex Hex { get; }

    public SetBoardPositionCommand(CardInstance card, Hex hex)
    {
        Card = card;
        Hex = hex;
    }

    public void Execute(CommandContext ctx) => ctx.Board.SetBoardPosition(Card, Hex);

    public override string ToString() => $"{GetType().Name} {Card.Definition.DisplayName} {Hex}";
}
