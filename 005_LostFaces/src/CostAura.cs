/*
 * Absolute cost override data, applied by CardAuraService only while When holds for the card.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class CostAura : IAura
{
    [SerializeReference] public IAbilityCondition When;
    [SerializeField] public int Cost;
}
