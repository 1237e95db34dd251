/// <summary>
/// Card tribe tags; None is value zero and the default, beside Beast.
/// </summary>
public enum CardTribe {
    None,
    Beast,
}
