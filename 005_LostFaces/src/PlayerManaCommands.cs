/*
 * Three mana commands: one changes the base maximum, one changes current mana clamped between 0
 * and MaxMana, and one refills current mana by pushing a modify for the missing amount.
 */
using System;

public class PlayerManaMaxModifyCommand : IGameCommand
{
    public int Modifier { get; }

    public PlayerManaMaxModifyCommand(int modifier) => Modifier = modifier;

    public void Execute(CommandContext ctx) => ctx.State.BaseMaxMana += Modifier;

    public override string ToString() => $"{GetType().Name} {Modifier}";
}

public class PlayerManaModifyCommand : IGameCommand
{
    public int Modifier { get; }

    public PlayerManaModifyCommand(int modifier) => Modifier = modifier;

    public void Execute(CommandContext ctx)
    {
        ctx.State.Mana = Math.Clamp(ctx.State.Mana + Modifier, 0, ctx.State.MaxMana);
    }

    public override string ToString() => $"{GetType().Name} {Modifier}";
}

public class PlayerManaRefillCommand : IGameCommand
{
    public void Execute(CommandContext ctx)
    {
        // With 3 of 7 mana the delta is 4; the floor at 0 keeps mana above the max from producing
        // a negative refill.
        var delta = UnityEngine.Mathf.Max(ctx.State.MaxMana - ctx.State.Mana, 0);
        ctx.Push(new PlayerManaModifyCommand(delta));
    }

    public override string ToString() => GetType().Name;
}
