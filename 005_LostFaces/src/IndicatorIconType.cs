/// <summary>
/// Indicator icon choices: None is zero, followed by three attack sizes, then Aoe and Magic.
/// </summary>
public enum IndicatorIconType {
    None,
    SmallAttack,
    MediumAttack,
    BigAttack,
    Aoe,
    Magic
}
