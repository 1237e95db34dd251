/// <summary>
/// Self trigger kinds; the explicit values leave 5, 6 and 8 unused.
/// </summary>
public enum SelfTrigger {
    OnPlayed,
    OnSummoned,
    OnDied,
    OnSurvivedDamage,
    OnHealed,
    OnTargetedBySpell = 7,
    OnInterval = 9,
    OnExploded = 10,
    OnAddedToHand = 11,
    OnCombatStart = 12,
    OnSprung = 13
}
