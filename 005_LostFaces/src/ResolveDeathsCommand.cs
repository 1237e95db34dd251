using System.Linq;


/// <summary>
/// Sweeps dead cards (<see cref="CardState.IsDead"/>, or HP ≤ 0 for non-object cards) off the board.
/// Sets <see cref="CardState.IsDead"/>, relocates them to the graveyard,
/// then raises <c>OnDied</c> on each corpse.
/// </summary>
public class ResolveDeathsCommand : IGameCommand
{
    public void Execute(CommandContext ctx)
    {
        // Object cards survive at 0 health and leave only when marked dead.
        var dead = ctx.State.Board
            .Where(c => c.IsDead || (c.Health <= 0 && c.Definition.Type != CardType.Object))
            .ToList();
        // All corpses are flagged and moved before any death trigger is pushed, so triggers see
        // every dead card already marked.
        foreach (var c in dead)
        {
            c.State.IsDead = true;
            ctx.Push(new CardMoveCommand(c, Zone.Graveyard));
        }
        foreach (var c in dead)
        {
            // OnDied still fires on a dead card because the self trigger allows that one kind.
            ctx.Push(new RaiseCardSelfTriggerCommand(c, SelfTrigger.OnDied));
            ctx.Push(new RaiseReactiveTriggerCommand(ReactiveTrigger.OnOtherCardDied, c));
        }
    }

    public override string ToString() => GetType().Name ?? "";
}
