/// <summary>
/// Card school labels; None is value zero, the default when unset.
/// </summary>
public enum CardSchool {
    None,
    Nature,
    Arcane,
    Occult,
    Enemy
}
