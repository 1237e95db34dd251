/// <summary>
/// The outcome of a level is victory or defeat, and Victory is value zero.
/// </summary>
public enum LevelResult {
    Victory,
    Defeat
}
