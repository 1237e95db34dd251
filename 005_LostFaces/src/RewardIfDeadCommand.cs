/// <summary>
/// Adds one copy of the reward card to the end of the owner's hand when the target's health is zero
/// or below. The dead flag is not checked, and a null reward or target skips the reward.
/// </summary>
public class RewardIfDeadCommand : IGameCommand
{
    public CardInstance Target { get; }
    public CardDefinition Reward { get; }
    public CardInstance Owner { get; }

    public RewardIfDeadCommand(CardInstance target, CardDefinition reward, CardInstance owner = null)
    {
        Target = target;
        Reward = reward;
        Owner = owner;
    }

    public void Execute(CommandContext ctx)
    {
        if (Reward == null || Target == null || Target.Health > 0) return;
        ctx.Push(new CardAddToHandCommand(Owner, Reward, 1, null, HandInsertPosition.End));
    }

    public override string ToString() => GetType().Name + " " + Reward?.DisplayName;
}
