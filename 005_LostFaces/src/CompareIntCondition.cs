/*
 * Compares two integer providers with the chosen operator. Both are evaluated with the candidate
 * as target and the source as owner.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class CompareIntCondition : IAbilityCondition
{
    [SerializeReference] private IIntProvider left;
    [SerializeField] private CompareOp op = CompareOp.Equal;
    [SerializeReference] private IIntProvider right;

    public bool CheckCondition(LevelState state, CardInstance source, CardInstance target)
    {
        // A missing side fails the condition instead of comparing against 0.
        if (left == null || right == null)
            return false;
        int a = left.GetValue(state, target, source);
        int b = right.GetValue(state, target, source);
        // An unrecognised operator value yields false.
        return op switch
        {
            CompareOp.Equal => a == b,
            CompareOp.NotEqual => a != b,
            CompareOp.Less => a < b,
            CompareOp.LessOrEqual => a <= b,
            CompareOp.Greater => a > b,
            CompareOp.GreaterOrEqual => a >= b,
            _ => false,
        };
    }
}
