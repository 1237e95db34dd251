using System;
using UnityEngine;

/// <summary>
/// Win when the player holds out for a set number of combat seconds.
/// Checks against <see cref="LevelState.CombatElapsedSeconds"/>.
/// </summary>
[Serializable]
public class SurviveDurationWinCondition : WinCondition {

    /// <summary>How long the player must survive, measured in
    /// <see cref="LevelState.CombatElapsedSeconds"/>. Zero disables the
    /// duration win entirely (IsMet never returns true).</summary>
    [Min(0f)]
    public float DurationSeconds = 120f;

    /// <summary>Seconds remaining on the countdown at the given elapsed
    /// time. Clamps to zero once the deadline has been reached.</summary>
    public float RemainingSeconds(float elapsedSeconds) {
        // Example: 120s duration at 45s elapsed leaves 75; past 120 it stays 0.
        return Mathf.Max(0f, DurationSeconds - elapsedSeconds);
    }

    public override bool IsMet(LevelState level) {
        // The DurationSeconds check keeps a zero duration from being met at elapsed zero.
        return DurationSeconds > 0f && level.CombatElapsedSeconds >= DurationSeconds;
    }
}
