/// <summary>
/// Card kinds are character, spell or object, and Character is value zero.
/// </summary>
public enum CardType {
    Character,
    Spell,
    Object
}
