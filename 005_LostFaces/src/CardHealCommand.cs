/*
 * Heals a card by at most the damage it has taken and stores the applied amount in LastHealAmount.
 * It always queues the card's own OnHealed trigger, and queues the OnOtherCardHealed reactive
 * trigger only when some health was restored.
 */
using UnityEngine;


public sealed class CardHealCommand : IGameCommand
{
    public CardInstance Target { get; }
    public int Amount { get; }
    public int EffectiveHeal { get; private set; }

    public CardHealCommand(CardInstance target, int amount)
    {
        Target = target;
        Amount = amount;
    }

    public void Execute(CommandContext ctx)
    {
        // Amount 5 on a card with 2 damage heals 2; a card with no damage heals 0.
        EffectiveHeal = Mathf.Min(Amount, Target.State.Damages);
        ctx.State.LastHealAmount = EffectiveHeal;
        Target.Heal(EffectiveHeal);
        ctx.Push(new RaiseCardSelfTriggerCommand(Target, SelfTrigger.OnHealed));
        if (EffectiveHeal > 0)
        {
            ctx.Push(new RaiseReactiveTriggerCommand(ReactiveTrigger.OnOtherCardHealed, Target));
        }
    }

    public override string ToString() => $"{GetType().Name} {Target.Definition.DisplayName} {Amount}";
}
