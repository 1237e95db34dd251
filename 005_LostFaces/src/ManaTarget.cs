/// <summary>
/// Selects which mana value is meant: the current amount or the maximum.
/// </summary>
public enum ManaTarget {
    Current,
    Max
}
