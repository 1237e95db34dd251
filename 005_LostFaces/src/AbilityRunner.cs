/// <summary>
/// Turns an effect and a chosen target into a game command. The command is either pushed to run at
/// once or scheduled to land after the configured projectile travel time. Run returns false only
/// when there is no effect or the effect builds no command.
/// </summary>
public static class AbilityRunner
{
    public static bool Run(CommandContext ctx, CardInstance owner, IAbilityEffect effect, CardInstance target, bool bending = false, bool instant = false)
    {
        if (effect == null)
            return false;

        IGameCommand cmd = effect.CreateCommandForTarget(ctx.State, target, owner);
        if (cmd == null)
            return false;

        if (cmd is CardDamageCommand damage)
            damage.Bending = bending;

        // Recorded before the command is pushed or scheduled, even for instant runs.
        if (owner != null)
            owner.LastAbilityTarget = target;

        if (instant || !Travels(cmd, owner, target))
        {
            ctx.Push(cmd);
            return true;
        }

        // targeted damage travels towards the target, then hits it.
        CardInstance hitTarget = target;
        if (cmd is CardDamageCommand dmg)
        {
            // dmg.Target is read after LockRedirect, so the scheduled hit is tied to whatever
            // target the damage command holds once locked.
            dmg.LockRedirect(ctx.State);
            hitTarget = dmg.Target;
        }

        ctx.Schedule(cmd, ctx.State.Config.ProjectileTravelSeconds, hitTarget);
        return true;
    }

    private static bool Travels(IGameCommand cmd, CardInstance owner, CardInstance target)
    {
        if (cmd is ModifyCorruptionCommand modCorr)
            return modCorr.Source != null;

        // Corruption changes travel whenever they have a source. Damage, damage-and-reward and
        // destroy-and-purify travel only toward a card other than the owner, and never from a
        // spell. Every other command is pushed at once.
        return cmd is CardDamageCommand
            || cmd is DamageAndRewardCommand
            || cmd is DestroyAndPurifyCommand
            ? target != null && target != owner && !IsSpell(owner)
            : false;
    }

    private static bool IsSpell(CardInstance card) => card != null && card.Definition.Type == CardType.Spell;
}
