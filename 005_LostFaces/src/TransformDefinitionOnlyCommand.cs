/// <summary>
/// Gives a card another definition while it keeps its own state and stats.
/// </summary>
public class TransformDefinitionOnlyCommand : IGameCommand
{
    public CardInstance Target { get; }
    public CardDefinition Definition { get; }

    public TransformDefinitionOnlyCommand(CardInstance target, CardDefinition definition)
    {
        Target = target;
        Definition = definition;
    }

    public void Execute(CommandContext ctx) => Target.Definition = Definition;

    public override string ToString() =>
        $"{GetType().Name} of {Target.Definition.DisplayName} into {Definition.DisplayName}";
}
