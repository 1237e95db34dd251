/*
 * Dispatches Self triggers. The board and hand commands push one per-card trigger command per
 * card. The per-card and enemy-passive commands run matching abilities through AbilityRunner, set
 * Triggered when any run returns true, and then push a death sweep.
 */
using System.Linq;


/// <summary>
/// Raises a Self trigger kind to every board card, then to the enemy's passive abilities.
/// </summary>
public class RaiseBoardSelfTriggerCommand : IGameCommand
{
    public SelfTrigger Kind { get; }

    public RaiseBoardSelfTriggerCommand(SelfTrigger kind) => Kind = kind;

    public void Execute(CommandContext ctx)
    {
        foreach (var card in ctx.State.Board)
            ctx.Push(new RaiseCardSelfTriggerCommand(card, Kind));
        // The enemy passive command is pushed after every board card's command.
        ctx.Push(new RaiseEnemyPassiveCommand(Kind));
    }

    public override string ToString() => $"{GetType().Name} {Kind}";
}

/// <summary>
/// Raises a Self trigger kind to every card in hand.
/// </summary>
public class RaiseHandSelfTriggerCommand : IGameCommand
{
    public SelfTrigger Kind { get; }

    public RaiseHandSelfTriggerCommand(SelfTrigger kind) => Kind = kind;

    public void Execute(CommandContext ctx)
    {
        foreach (var card in ctx.State.Hand)
            ctx.Push(new RaiseCardSelfTriggerCommand(card, Kind));
    }

    public override string ToString() => $"{GetType().Name} {Kind}";
}

/// <summary>
/// Runs one card's Self abilities for a trigger kind. OnDied fires once more for each
/// board card carrying an additional on-death trigger aura.
/// </summary>
public class RaiseCardSelfTriggerCommand : IGameCommand
{
    /// <summary>
    /// When set, only this ability instance runs, matched by reference.
    /// </summary>
    private readonly SelfAbility _only;
    /// <summary>
    /// When set, this card replaces the triggering card as the origin handed to target resolution.
    /// </summary>
    private readonly CardInstance _origin;

    public CardInstance Card { get; }
    public SelfTrigger Kind { get; }
    /// <summary>
    /// True once any AbilityRunner.Run call here returned true; ToString reports it as fired or
    /// no-op.
    /// </summary>
    public bool Triggered { get; private set; }

    public RaiseCardSelfTriggerCommand(CardInstance card, SelfTrigger kind, SelfAbility only = null, CardInstance origin = null)
    {
        Card = card;
        Kind = kind;
        _only = only;
        _origin = origin;
    }

    public void Execute(CommandContext ctx)
    {
        if (Card == null) return;
        // Dead cards still run OnDied abilities, which lets death triggers reach corpses; every
        // other kind is skipped for them.
        if (Card.IsDead && Kind != SelfTrigger.OnDied) return;

        var abilities = Card.AllAbilities.OfType<SelfAbility>()
            .Where(a => a.Trigger == Kind && (_only == null || ReferenceEquals(a, _only)))
            .ToList();
        // With no matching abilities no death sweep is pushed.
        if (abilities.Count == 0) return;

        // Two board cards with the additional on-death aura make OnDied run the same abilities
        // over three passes.
        var passes = 1;
        if (Kind == SelfTrigger.OnDied)
            passes += ctx.State.Board.Count(c => c != null && c.Definition.Aura is AdditionalOnDeathTriggerAura);

        for (var pass = 0; pass < passes; ++pass)
        {
            foreach (var ability in abilities)
            {
                // Checked again for each ability in case the card died while earlier abilities
                // ran.
                if (Card.IsDead && Kind != SelfTrigger.OnDied) continue;
                foreach (var target in ability.ResolveTargets(ctx.State, Card, _origin ?? Card))
                    if (AbilityRunner.Run(ctx, Card, ability.Effect, target,
                            Kind == SelfTrigger.OnInterval, Kind == SelfTrigger.OnSprung))
                        Triggered = true;
            }
        }
        // Sweeps any card the abilities left flagged dead or at zero health or below.
        ctx.Push(new ResolveDeathsCommand());
    }

    public override string ToString() =>
        $"{GetType().Name} {Card.Definition.DisplayName} for {Kind} trigger ({(Triggered ? "fired" : "no-op")})";
}

/// <summary>
/// Runs the current level's enemy passive abilities for a Self trigger kind.
/// </summary>
public class RaiseEnemyPassiveCommand : IGameCommand
{
    public SelfTrigger Kind { get; }
    public bool Triggered { get; private set; }

    public RaiseEnemyPassiveCommand(SelfTrigger kind) => Kind = kind;

    public void Execute(CommandContext ctx)
    {
        // A missing level or ability list ends the command without a death sweep.
        var abilities = ctx.State.CurrentLevel?.PassiveAbilities;
        if (abilities == null) return;

        foreach (var ability in abilities)
        {
            if (ability.Trigger != Kind) continue;
            // Enemy abilities have no source card, so null is passed as both owner and origin.
            foreach (var target in ability.ResolveTargets(ctx.State, null, null))
                if (AbilityRunner.Run(ctx, null, ability.Effect, target))
                    Triggered = true;
        }
        ctx.Push(new ResolveDeathsCommand());
    }

    public override string ToString() => $"{GetType().Name} {Kind} ({(Triggered ? "fired" : "no-op")})";
}
