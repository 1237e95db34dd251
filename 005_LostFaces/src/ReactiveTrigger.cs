/// <summary>
/// Reactive event kinds, numbered zero to seven in their declared order.
/// </summary>
public enum ReactiveTrigger {
    OnOtherCardSummoned,
    OnOtherCardDied,
    OnOtherCardHealed,
    OnCardDrawn,
    OnSpellCast,
    OnOtherCardDamaged,
    OnCardPlayed,
    OnCardExploded
}
