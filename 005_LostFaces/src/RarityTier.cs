/// <summary>
/// Bottommost = Common
/// Top right and Second to Last = Rare
/// Last = New
/// NONE = N/A (Docs, Fleeting)
/// </summary>
public enum RarityTier {
    /// <summary>
    /// The value 2 is unused; keep these numbers, they are what gets stored.
    /// </summary>
    Common = 0,
    Rare = 1,
    Legendary = 3,
    None = 4
}
