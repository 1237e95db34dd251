/// <summary>
/// Carries a channeled card through the command stream; executing it changes no state, and ToString
/// names the card.
/// </summary>
public class ChannelCompleteCommand : IGameCommand
{
    public CardInstance Card { get; }

    public ChannelCompleteCommand(CardInstance card) => Card = card;

    public void Execute(CommandContext ctx)
    {
    }

    public override string ToString() => GetType().Name + " " + Card.Definition.DisplayName;
}
