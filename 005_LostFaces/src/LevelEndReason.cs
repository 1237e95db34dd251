/// <summary>
/// The three ways a level can end: hero died, enemy died or corruption maxed.
/// </summary>
public enum LevelEndReason {
    HeroDied,
    EnemyDied,
    CorruptionMaxed
}
