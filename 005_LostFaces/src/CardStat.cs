/// <summary>
/// Names which card stat is meant: health, cost or attack.
/// </summary>
public enum CardStat {
    Health,
    Cost,
    Attack
}
