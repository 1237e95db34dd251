/// <summary>
/// A two-way corruption choice of purify or absorb, with Purify as the default value.
/// </summary>
public enum CorruptionChoice {
    Purify,
    Absorb
}
