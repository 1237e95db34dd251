/*
 * Shifts the combat elapsed-seconds clock by a signed amount and never lets it go below zero: 3
 * seconds minus 5 gives 0.
 */
using UnityEngine;



public class ModifyRitualClockCommand : IGameCommand
{
    public float Seconds { get; }

    public ModifyRitualClockCommand(float seconds) => Seconds = seconds;

    public void Execute(CommandContext ctx)
    {
        var s = ctx.State;
        s.CombatElapsedSeconds = Mathf.Max(0f, s.CombatElapsedSeconds + Seconds);
    }

    public override string ToString() => $"{GetType().Name} {Seconds}";
}
