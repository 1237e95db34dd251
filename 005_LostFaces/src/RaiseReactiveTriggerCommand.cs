using System.Linq;


/// <summary>
/// Resolves one observer card's OnCardX triggers for a matching event.
/// </summary>
public class RaiseCardReactiveTriggerCommand : IGameCommand
{
    public CardInstance Card { get; }
    public ReactiveTrigger Kind { get; }
    public CardInstance Actor { get; }
    public bool Triggered { get; private set; }

    public RaiseCardReactiveTriggerCommand(CardInstance card, ReactiveTrigger kind, CardInstance actor)
    {
        Card = card;
        Kind = kind;
        Actor = actor;
    }

    public void Execute(CommandContext ctx)
    {
        // A card never reacts to its own action.
        if (Card == null || ReferenceEquals(Card, Actor)) return;
        var zone = ctx.State.GetZoneOf(Card);
        // A card in no zone observes nothing, and dead cards observe only from the graveyard.
        if (zone == Zone.None || (Card.IsDead && zone != Zone.Graveyard)) return;

        var abilities = Card.AllAbilities.OfType<ReactiveAbility>()
            .Where(a => a.Trigger == Kind && a.ObserverZone == zone && a.MatchesActor(Actor))
            .ToList();
        if (abilities.Count == 0) return;

        foreach (var ability in abilities)
            foreach (var target in ability.ResolveTargets(ctx.State, Card, Actor))
                if (AbilityRunner.Run(ctx, Card, ability.Effect, target))
                    Triggered = true;
        // Only runs when some ability matched, sweeping the deaths it caused.
        ctx.Push(new ResolveDeathsCommand());
    }

    public override string ToString() =>
        $"{GetType().Name} {Card.Definition.DisplayName} for {Kind} trigger ({(Triggered ? "fired" : "no-op")})";
}
/// <summary>
/// Raises a reactive trigger to every zone observer, board then hand then graveyard.
/// </summary>
public class RaiseReactiveTriggerCommand : IGameCommand
{
    public ReactiveTrigger Kind { get; }
    public CardInstance Actor { get; }

    public RaiseReactiveTriggerCommand(ReactiveTrigger kind, CardInstance actor = null)
    {
        Kind = kind;
        Actor = actor;
    }

    public void Execute(CommandContext ctx)
    {
        // Every card in each zone gets a command; filtering happens in the per-card command.
        foreach (var card in ctx.State.Board)
            ctx.Push(new RaiseCardReactiveTriggerCommand(card, Kind, Actor));
        foreach (var card in ctx.State.Hand)
            ctx.Push(new RaiseCardReactiveTriggerCommand(card, Kind, Actor));
        foreach (var card in ctx.State.Graveyard)
            ctx.Push(new RaiseCardReactiveTriggerCommand(card, Kind, Actor));
    }

    public override string ToString() => $"{GetType().Name} {Kind}";
}
