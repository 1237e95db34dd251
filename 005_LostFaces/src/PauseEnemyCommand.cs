/*
 * Pauses the current enemy until the next card is played or for a set number of seconds, and does
 * nothing when there is no enemy state.
 */
using UnityEngine;

public class PauseEnemyCommand : IGameCommand
{
    public float Seconds { get; }
    public bool UntilCardPlayed { get; }
    public CardInstance Source { get; }
    public Color FillColor { get; }

    public PauseEnemyCommand(float seconds, bool untilCardPlayed, CardInstance source, Color fillColor)
    {
        Seconds = seconds;
        UntilCardPlayed = untilCardPlayed;
        Source = source;
        FillColor = fillColor;
    }

    public void Execute(CommandContext ctx)
    {
        var enemy = ctx.State.EnemyState;
        if (enemy == null) return;
        if (UntilCardPlayed)
        {
            enemy.PausedUntilCardPlayed = true;
        }
        else
        {
            // A timed pause is extended but never shortened: 2 seconds left and a 1-second pause
            // keep 2.
            enemy.PauseSecondsRemaining = Mathf.Max(enemy.PauseSecondsRemaining, Seconds);
        }
    }

    public override string ToString() =>
        UntilCardPlayed ? GetType().Name + " until next card" : $"{GetType().Name} for {Seconds}s";
}
