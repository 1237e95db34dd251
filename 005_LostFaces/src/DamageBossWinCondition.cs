/*
 * Win condition met once the enemy card's DamagesTaken reaches DamageRequired; with no enemy card,
 * the dealt count is zero.
 */
using System;
using UnityEngine;

[Serializable]
public class DamageBossWinCondition : WinCondition
{
    [Min(1)] public int DamageRequired = 50;

    public int Total => DamageRequired;

    public int DealtCount(LevelState level) => level.EnemyCard?.State.DamagesTaken ?? 0;

    public override bool IsMet(LevelState level) =>
        DamageRequired > 0 && DealtCount(level) >= DamageRequired;
}
