using System;
using UnityEngine;

// Pauses the enemy for `seconds`, or, with untilCardPlayed, until the player plays a card.
[Serializable]
public sealed class PauseEnemyEffect : IAbilityEffect
{
    [SerializeField] private float seconds;
    [SerializeField] private bool untilCardPlayed;
    [SerializeField] private Color fillColor = Color.white;

    public IGameCommand CreateCommandForTarget(LevelState state, CardInstance target = null, CardInstance owner = null)
        => new PauseEnemyCommand(seconds, untilCardPlayed, owner, fillColor);

    /// <summary>
    /// Fires with a positive duration or when waiting for a card play.
    /// </summary>
    public bool CanTrigger(LevelState state, CardInstance target = null, CardInstance owner = null)
        => untilCardPlayed || seconds > 0f;
}
