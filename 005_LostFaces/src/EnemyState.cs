using Newtonsoft.Json;

/// <summary>
/// Pause state of the level's enemy, saved with the level.
/// </summary>
public class EnemyState
{
    public float PauseSecondsRemaining { get; set; }

    public bool PausedUntilCardPlayed { get; set; }

    [JsonIgnore]
    public bool IsPaused => PausedUntilCardPlayed || PauseSecondsRemaining > 0f;
}
