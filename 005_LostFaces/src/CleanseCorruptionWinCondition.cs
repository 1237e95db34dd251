/*
 * Win condition met once the level's corruption falls to or below Threshold, inclusive.
 */
using System;
using UnityEngine;

[Serializable]
public class CleanseCorruptionWinCondition : WinCondition
{
    [Min(0f)] public float Threshold;

    public override bool IsMet(LevelState level)
    {
        return level.Corruption <= Threshold;
    }
}
