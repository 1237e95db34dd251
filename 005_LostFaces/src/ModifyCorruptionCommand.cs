/*
 * Adds a signed amount to the shared corruption value and clamps it between 0 and MaxCorruption; 8
 * plus 5 with a max of 10 gives 10.
 */
using UnityEngine;


public class ModifyCorruptionCommand : IGameCommand
{
    public float Modifier { get; }
    public CardInstance Source { get; }

    public ModifyCorruptionCommand(float modifier, CardInstance source = null)
    {
        Modifier = modifier;
        Source = source;
    }

    public void Execute(CommandContext ctx)
    {
        var s = ctx.State;
        s.Corruption = Mathf.Clamp(s.Corruption + Modifier, 0f, s.MaxCorruption);
    }

    public override string ToString() => $"{GetType().Name} {Modifier}";
}
