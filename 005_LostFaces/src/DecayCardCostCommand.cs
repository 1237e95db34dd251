/*
 * Lowers the cost of a card that is still in hand by one each run, or explodes it into the
 * graveyard once its cost is already zero or below.
 */
using System;
using System.Linq;


public class DecayCardCostCommand : IGameCommand
{
    public CardInstance Target { get; }

    public DecayCardCostCommand(CardInstance target) => Target = target;

    public void Execute(CommandContext ctx)
    {
        if (Target == null) return;
        if (!ctx.State.Hand.Contains(Target)) return;

        // Base 3 with modifier -3 totals 0, so the card explodes instead of dropping its cost to
        // -1.
        if (Target.State.BaseCost + Target.State.CostMod <= 0)
        {
            ctx.Push(new RaiseCardSelfTriggerCommand(Target, SelfTrigger.OnExploded));
            ctx.Push(new RaiseReactiveTriggerCommand(ReactiveTrigger.OnCardExploded, Target));
            ctx.Push(new CardMoveCommand(Target, Zone.Graveyard));
            return;
        }

        Target.Modify(CardStat.Cost, -1);
    }

    public override string ToString() => GetType().Name + " " + Target.Definition.DisplayName;
}
