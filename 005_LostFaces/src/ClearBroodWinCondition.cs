/*
 * Win condition met once enemy-side minions (never the enemy card itself) have been seen alive on
 * the board and then none remain alive.
 */
using System;
using System.Linq;

[Serializable]
public class ClearBroodWinCondition : WinCondition
{
    public override WinConditionState CreateState() => new ClearBroodWinConditionState();

    public override bool IsMet(LevelState level)
    {
        if (level.WinConditionState is not ClearBroodWinConditionState state) return false;
        int alive = level.Board.Count(c => IsMinion(level, c));
        // Seen latches, so a board that starts empty is no win; e.g. alive 2 on one check, then 0
        // later, returns true.
        if (alive > 0) state.Seen = true;
        return state.Seen && alive == 0;
    }

    private static bool IsMinion(LevelState level, CardInstance card)
    {
        return card != null && !card.IsDead && card.IsEnemySide() && !ReferenceEquals(card, level.EnemyCard);
    }
}

public class ClearBroodWinConditionState : WinConditionState
{
    public bool Seen { get; set; }
}
