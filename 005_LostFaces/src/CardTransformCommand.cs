/// <summary>
/// Turns the target into the model by taking the model's definition and adopting its stats into the
/// target's own state, so the same target instance stays in its zone.
/// </summary>
public class CardTransformCommand : IGameCommand
{
    public CardInstance Target { get; }
    public CardInstance Model { get; }

    public CardTransformCommand(CardInstance target, CardInstance model)
    {
        Target = target;
        Model = model;
    }

    public void Execute(CommandContext ctx)
    {
        Target.Definition = Model.Definition;
        Target.State.AdoptStatsFrom(Model.State);
    }

    public override string ToString() =>
        GetType().Name + " of " + Target.Definition.DisplayName + " into " + Model.Definition.DisplayName;
}
