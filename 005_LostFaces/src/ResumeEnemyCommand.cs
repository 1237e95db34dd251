/// <summary>
/// Clears both kinds of enemy pause at once, the timed countdown and the wait for a played card,
/// and does nothing without enemy state.
/// </summary>
public class ResumeEnemyCommand : IGameCommand
{
    public void Execute(CommandContext ctx)
    {
        var enemy = ctx.State.EnemyState;
        if (enemy == null) return;
        enemy.PauseSecondsRemaining = 0f;
        enemy.PausedUntilCardPlayed = false;
    }

    public override string ToString() => GetType().Name;
}
