/// <summary>
/// Records the definition of the character just played; an untransformed spectral image is not
/// recorded, so spectral cards keep following the last other character.
/// </summary>
public class SetLastCharacterCommand : IGameCommand
{
    public CardDefinition Definition { get; }

    public SetLastCharacterCommand(CardDefinition definition) => Definition = definition;

    public void Execute(CommandContext ctx)
    {
        if (Definition.Id != CardDefinition.SpectralImageId)
            ctx.State.LastCharacterPlayed = Definition;
    }

    public override string ToString() => $"{GetType().Name} {Definition?.DisplayName}";
}
