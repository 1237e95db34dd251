/*
 * Opens or lengthens a window in which CardInstance.Damage caps accumulated damage so health stays
 * above zero.
 */
using UnityEngine;

/// <summary>
/// Applies/extends a health floor.
/// </summary>
public sealed class ApplyHealthFloorCommand : IGameCommand
{
    public CardInstance Target { get; }
    public float Seconds { get; }

    public ApplyHealthFloorCommand(CardInstance target, float seconds)
    {
        Target = target;
        Seconds = seconds;
    }

    public void Execute(CommandContext ctx)
    {
        // Max keeps the longer window instead of adding them: 2s left plus a 5s apply gives 5s,
        // while 5s left plus 2s stays 5s.
        Target.State.HealthFloorSecondsRemaining =
            Mathf.Max(Target.State.HealthFloorSecondsRemaining, Seconds);
    }
    
    public override string ToString() => $"{GetType().Name} {Target.Definition.DisplayName} {Seconds}s";
}
