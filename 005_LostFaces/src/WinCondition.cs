using System;
using Newtonsoft.Json;

/// <summary>
/// One way a level can be won. Levels compose one or more of these.
///
/// To author a new way to win, subclass this, mark it [Serializable], add
/// serialized parameters and implement IsMet.
/// </summary>
public abstract class WinCondition {

    /// <summary>
    /// Levels compose several conditions; each must answer from LevelState alone or from its own
    /// CreateState data.
    /// </summary>
    public abstract bool IsMet(LevelState level);

    /// <summary>Per-run progress state this condition needs. Null for
    /// stateless conditions — the default.</summary>
    public virtual WinConditionState CreateState() {
        // Returning null means the caller must not expect per-run state for this condition.
        return null;
    }

    /// <summary>Called when the level starts.
    /// Default: no-op.</summary>
    public virtual void OnLevelStart(LevelState level) {
    }

    /// <summary>Called when combat starts.
    /// Default: no-op.</summary>
    public virtual void OnCombatStart(LevelState level) {
    }

    /// <summary>Called when a card draw resolves. Returning a non-null card
    /// lets this condition decide what the draw delivers. Return null for
    /// normal deck behavior, which is the default.</summary>
    public virtual CardInstance InterceptDraw(LevelState level) {
        // A non-null result replaces the deck draw; null leaves the normal draw in place.
        return null;
    }
}

/// <summary>
/// Per-run progress behind a <see cref="WinCondition.CreateState"/>. The
/// condition that returns one interprets it — no required progress fields
/// here.
/// </summary>
public abstract class WinConditionState {
}
