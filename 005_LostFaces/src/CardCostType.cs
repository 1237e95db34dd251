/// <summary>
/// Names the two resources a card cost is counted in: mana or corruption.
/// </summary>
public enum CardCostType {
    Mana,
    Corruption,
}
