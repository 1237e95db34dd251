/// <summary>
/// A three-way stat state of normal, negative or positive, with Normal as the default.
/// </summary>
public enum CardStatState {
    Normal,
    Negative,
    Positive
}
