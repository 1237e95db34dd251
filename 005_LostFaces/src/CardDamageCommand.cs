using UnityEngine;

/// <summary>
/// Applies damage to one card, resolving a <see cref="DamageRedirectAura"/>: while the target
/// is one of the player's own (non-enemy-side) cards and the damage source is enemy-side,
/// a random living, visible ally whose aura is a <see cref="DamageRedirectAura"/> absorbs
/// the hit instead.
///
/// The redirect is resolved once, either eagerly through <see cref="LockRedirect"/> or at
/// execution time, and the resolved target is kept for the rest of the command's life.
/// </summary>
public class CardDamageCommand : IGameCommand
{
    public CardInstance Target { get; private set; }
    public CardInstance Source { get; }
    public int Damages { get; }

    public bool Bending { get; set; }
    public bool InfiniteDamage { get; set; }
    
    private bool _redirectLocked;
    
    public CardDamageCommand(CardInstance target, int damages, CardInstance source = null)
    {
        Target = target;
        Damages = damages;
        Source = source;
    }

    /// <summary>Eagerly resolve/lock redirect (see class doc).</summary>
    public void LockRedirect(LevelState state)
    {
        // Runs redirect resolution at lock time, so the target chosen here is kept even if the
        // board changes before execution.
        Target = ResolveRedirect(state, Target);
        _redirectLocked = true;
    }

    public void Execute(CommandContext ctx)
    {
        if (!_redirectLocked)
        {
            Target = ResolveRedirect(ctx.State, Target);
        }

        // Infinite damage equals current health, so a card already at zero takes nothing and the
        // command stops.
        int effectiveDamages = InfiniteDamage ? Target.Health : Damages;
        if (effectiveDamages <= 0) return;

        // Invisibility is checked after the redirect, so an ally hit redirected to a redirect card
        // still lands; invisible cards are excluded from candidates.
        if (Target.IsInvisible) return;

        if (Target.State.DivineShield)
        {
            // A shield absorbs one whole hit of any size and is then consumed.
            Target.State.DivineShield = false;
            return;
        }

        Target.Damage(effectiveDamages);

        // A card held at one health by the floor counts as surviving and raises the survival
        // trigger.
        if (Target.Health > 0)
        {
            ctx.Push(new RaiseCardSelfTriggerCommand(Target, SelfTrigger.OnSurvivedDamage, null, null));
        }

        // Raised even when the card died, after the survival trigger is queued.
        ctx.Push(new RaiseReactiveTriggerCommand(ReactiveTrigger.OnOtherCardDamaged, Target));
    }

    /// <summary>
    /// Returns a random eligible redirect card for an enemy-sourced hit on an ally,
    /// or <paramref name="target"/> when none applies.
    /// </summary>
    private CardInstance ResolveRedirect(LevelState state, CardInstance target)
    {
        // Only enemy-sourced hits on non-enemy cards are redirected; unsourced damage always hits
        // its target.
        if (target == null || target.IsEnemySide()) return target;
        if (Source == null || !Source.IsEnemySide()) return target;
        
        var candidates = new System.Collections.Generic.List<CardInstance>();
        foreach (CardInstance card in state.Board)
        {
            // The target itself can be picked when it carries the aura, in which case it takes the
            // hit as normal.
            if (card == null || card.IsDead || card.IsEnemySide() || card.IsInvisible) continue;
            if (card.Definition.Aura is DamageRedirectAura) candidates.Add(card);
        }

        if (candidates.Count <= 0) return target;
        return ListUtils.RandomItem(candidates, null);
    }

    public override string ToString() => $"{GetType().Name} {Target.Definition.DisplayName} {Damages}";
}
