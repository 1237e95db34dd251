/// <summary>
/// Records the definition of the spell just cast.
/// </summary>
public class SetLastSpellCastCommand : IGameCommand
{
    public CardDefinition Definition { get; }

    public SetLastSpellCastCommand(CardDefinition definition) => Definition = definition;

    public void Execute(CommandContext ctx) => ctx.State.LastSpellCast = Definition;

    public override string ToString() => $"{GetType().Name} {Definition?.DisplayName}";
}
