using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using R3;

/// <summary>
/// Everything a scripted tutorial step needs: messages, draws, animations, input locks and waits.
/// </summary>
public interface ITutorialStage {
    /// <summary>Player-side card — pointer target for atlas highlights.</summary>
    CardInstance PlayerCard { get; }
    /// <summary>Enemy-side card — pointer target for atlas highlights.</summary>
    CardInstance EnemyCard { get; }

    /// <summary>Fires when any card starts being dragged.</summary>
    Observable<Unit> OnCardDragStarted { get; }

    /// <summary>
    /// Shows the primary bubble for the speaker; HideMessage removes it.
    /// </summary>
    void ShowMessage(CardInstance speaker, string text);
    /// <summary>
    /// Same as ShowMessage, but the bubble is placed below the speaker.
    /// </summary>
    void ShowMessageBelow(CardInstance speaker, string text);
    /// <summary>Bubble below the primary (enemy) one — for a second line of dialogue.</summary>
    void ShowSecondaryMessage(CardInstance speaker, string text);
    /// <summary>
    /// Hides the primary bubble only; the secondary one needs HideSecondaryMessage.
    /// </summary>
    void HideMessage();
    /// <summary>
    /// Hides only the secondary bubble and leaves the primary one as it is.
    /// </summary>
    void HideSecondaryMessage();

    /// <summary>Attach a hover bubble to a specific card.</summary>
    IDisposable BindHoverFeedback(CardInstance card, string text);
    /// <summary>Hover bubble over one card, filled with a different speaker's portrait.</summary>
    IDisposable BindHoverFeedback(CardInstance hoverCard, CardInstance speaker, string text);
    /// <summary>Like <see cref="BindHoverFeedback(CardInstance, CardInstance, string)"/>,
    /// but empty cards pass hover through to cards beneath. Use for slot-tip text — if
    /// the tip vanished on empty cards, moving off a card onto an empty slot would fire
    /// MouseOut with no MouseOver (IncludeEmpty makes empties block rather than pass).</summary>
    IDisposable BindHoverMessage(CardInstance hoverCard, CardInstance speaker, string text);

    /// <summary>Enter-key shortcut for advancing steps.</summary>
    UniTask WaitForContinueAsync(CancellationToken ct);
    /// <summary>Whichever comes first: Enter key OR a timeout in seconds.</summary>
    UniTask WaitForContinueOrDelayAsync(float seconds, CancellationToken ct);
    /// <summary>
    /// Completes when the given card is dragged, not when it is played; cancel it with ct.
    /// </summary>
    UniTask WaitForCardDraggedAsync(CardInstance card, CancellationToken ct);
    /// <summary>
    /// Completes only when this card is played, so put any lead-up dialogue before awaiting it.
    /// </summary>
    UniTask WaitForCardPlayedAsync(CardInstance card, CancellationToken ct);
    /// <summary>Spell flavour of <see cref="WaitForCardPlayedAsync"/> — completes when
    /// <paramref name="card"/> resolves a cast, so a taught spell's effect can land at
    /// its own beat rather than being pre-applied during the build-up dialogue.</summary>
    UniTask WaitForSpellCastAsync(CardInstance card, CancellationToken ct);

    /// <summary>
    /// Fires the hero's interval effect once, when the script calls for it, not on a clock.
    /// </summary>
    void TriggerHeroInterval();
    /// <summary>Pulse the journal scribble — self-defends against a wind-up loop that
    /// already fired once, so tutorial-only spellings stay out of production code.</summary>
    void TriggerCardInterval(CardInstance card);
    /// <summary>
    /// Draws the next player card into the hand and returns it, so later steps can refer to that
    /// same card.
    /// </summary>
    CardInstance DrawPlayerToHand();
    /// <summary>
    /// Draws the card with this id, so the script knows exactly which card arrives.
    /// </summary>
    CardInstance DrawCardToHand(string cardId);

    /// <summary>Free draw (no mana) — the deck is rigged to cash it in the same frame.
    /// Fires Drawn, so the wound's scribble dance builds as the card enters.</summary>
    CardInstance DrawFreeCardToHand(string cardId);

    /// <summary>Plain N-card draw for the stage's own design-authored deck — the level
    /// generator's mulligan rules do not apply to a scripted opening, so every draw-N
    /// in a tutorial stage routes through here instead of the level's draw-4 ceremony.</summary>
    void DrawFromDeck(int count);

    /// <summary>
    /// Switches from the scripted setup to live play; call it after the scripted setup steps.
    /// </summary>
    void GoLive();
    /// <summary>Flip both cards above the journal and wait out the flip animation.</summary>
    UniTask RevealFragmentsAsync(CancellationToken ct);
    /// <summary>Pluck both fragments out of the journal and fly them to the decks.</summary>
    UniTask SendFragmentsToDeckAsync(CancellationToken ct);

    /// <summary>Enemy card attacks the hero slot for <paramref name="damage"/> — pointer
    /// off while the attack wind-up runs, so the player observes rather than hovers.</summary>
    UniTask EnemyAttackHeroAsync(int damage, CancellationToken ct);
    /// <summary>The enemy channels its own corruption toward <paramref name="target01"/>
    /// — a trickle of cinders into the pouch, bar following at the real-time slope.</summary>
    UniTask EnemyChannelCorruptionAsync(float target01, int projectileCount, float intervalSeconds, CancellationToken ct);
    /// <summary>Sequential neutral animation of a whole side's boards — hero slot then
    /// every placed card in slot order, pointer shut off for the duration.</summary>
    UniTask AnimateBoardAsync(bool enemySide, CancellationToken ct);

    /// <summary>
    /// Puts the boards on screen; call it before steps that point at board cards.
    /// </summary>
    void ShowBoards();
    /// <summary>
    /// Locks all pointer input; Unlock or RestrictInputTo opens it again.
    /// </summary>
    void LockInput();
    /// <summary>Pointer-grab only the given cards (their hover tooltips stay on) — so the
    /// player can't drag a card whose lesson the overlay is about to teach.</summary>
    void RestrictInputTo(params CardInstance[] cards);
    /// <summary>Turn a card's hover tooltip on/off without touching the pointer grab —
    /// the tutorial reads lesson-card text that plain input-locking would hide.</summary>
    void SetHoverEnabled(CardInstance card, bool enabled);
    /// <summary>
    /// Clears LockInput and RestrictInputTo; hover flags set through SetHoverEnabled are set
    /// separately.
    /// </summary>
    void Unlock();
    /// <summary>
    /// Pauses or resumes the enemy clock; pass false to resume before combat goes on.
    /// </summary>
    void SuspendEnemyClock(bool suspended);
    /// <summary>Freeze/thaw every ally-side card built on a gameplay-time clock —
    /// per-second passives and interval individuals — so the intro can't fire them
    /// while the camera pans and dialog runs.</summary>
    void SuspendAllyIntervals(bool suspended);

    /// <summary>Flip the far hand's cards face-up and play the run-in anim. Call
    /// <see cref="RevealEnemyAsync"/> afterwards to wait for it to finish.</summary>
    void RevealEnemy();
    /// <summary>Wait for the far hand's run-in anim to currently in flight finish.</summary>
    UniTask RevealEnemyAsync(CancellationToken ct);
    /// <summary>Bring the mana counter on screen, sliding in from the edge.</summary>
    void ShowManaCounter();
    /// <summary>Bring the corruption meter on screen, sliding in from the edge.</summary>
    void ShowCorruptionMeter();
    /// <summary>Pour projectiles into the corruption meter until it reads
    /// <paramref name="target01"/> (0–1) — raw visual, the logic is scripted.</summary>
    UniTask AnimateCorruptionToAsync(float target01, float durationSeconds, CancellationToken ct);
    /// <summary>Set mana to <paramref name="amount"/> outright (raising the pool) — not
    /// additive; the tutorial's pipeline stands in for real regen. Schedule after any
    /// effect-driven mana animation so it reads as a fresh grant, not the stack reset.</summary>
    void GrantMana(int amount);
    /// <summary>Lift the mulligan overlap gate + post-mulligan regen delay without
    /// re-drawing — for stages that keep their rigged hand but need normal mana flow.</summary>
    void ResumeManaRegen();
    /// <summary>Bust a mulligan overlap gate the director armed just for this one draw,
    /// then wait for it — no hand dump, no regen-delay pairing. For forced plays that
    /// land mid-sequence while the hand is already dealt and mana already regenerating.</summary>
    UniTask<CardInstance> WaitForCardDrawnAsync(CancellationToken ct);
}
