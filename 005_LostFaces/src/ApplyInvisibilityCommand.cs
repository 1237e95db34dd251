using UnityEngine;

/// <summary>
/// Applies/extends invisibility: while the card still has <see cref="CardState.InvisibleSecondsRemaining"/>
/// left, <c>CardDamageCommand</c> treats it as immune and skips the hit.
/// </summary>
public sealed class ApplyInvisibilityCommand : IGameCommand
{
    public CardInstance Target { get; }
    public float Seconds { get; }

    public ApplyInvisibilityCommand(CardInstance target, float seconds)
    {
        Target = target;
        Seconds = seconds;
    }

    public void Execute(CommandContext ctx)
    {
        // Keeps the longer of the two durations; repeated applications never add up.
        Target.State.InvisibleSecondsRemaining =
            Mathf.Max(Target.State.InvisibleSecondsRemaining, Seconds);
    }

    public override string ToString() => $"{GetType().Name} {Target.Definition.DisplayName} {Seconds}s";
}
