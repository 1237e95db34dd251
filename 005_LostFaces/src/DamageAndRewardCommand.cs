/// <summary>
/// Pushes two commands, both credited to the owner: damage to the target, and a reward check that
/// puts the reward card in the owner's hand if the target's health ends at zero or below.
/// </summary>
public class DamageAndRewardCommand : IGameCommand
{
    public CardInstance Target { get; }
    public int Damages { get; }
    public CardDefinition Reward { get; }
    public CardInstance Owner { get; }

    public DamageAndRewardCommand(CardInstance target, int damages, CardDefinition reward, CardInstance owner = null)
    {
        Target = target;
        Damages = damages;
        Reward = reward;
        Owner = owner;
    }

    public void Execute(CommandContext ctx)
    {
        ctx.Push(new CardDamageCommand(Target, Damages, Owner));
        ctx.Push(new RewardIfDeadCommand(Target, Reward, Owner));
    }

    public override string ToString() => $"{GetType().Name} {Target.Definition.DisplayName} {Damages}";
}
