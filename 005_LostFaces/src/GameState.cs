using System.Collections.Generic;

/// <summary>
/// The player's saved progress: completed levels, free mode and the corruption choice.
/// </summary>
public class GameState
{
    /// <summary>
    /// Every chapter and level is open in free mode.
    /// </summary>
    public bool FreeMode { get; set; }

    public bool HasPendingCorruptionChoice { get; set; }

    public CorruptionChoice? LastCorruptionChoice { get; set; }

    public List<string> CompletedLevels { get; set; } = new();

    public bool IsLevelCompleted(string levelId) => CompletedLevels.Contains(levelId);

    /// <summary>
    /// A victory completes the level; a defeat changes nothing.
    /// </summary>
    public void RecordLevelResult(string levelId, LevelResult result)
    {
        if (result == LevelResult.Victory && !IsLevelCompleted(levelId))
            CompletedLevels.Add(levelId);
    }

    public void ResolveCorruptionChoice(CorruptionChoice choice)
    {
        LastCorruptionChoice = choice;
        HasPendingCorruptionChoice = false;
    }
}
