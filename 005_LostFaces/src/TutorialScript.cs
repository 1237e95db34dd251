/*
 * Plays the tutorial as one linear async sequence of five beats against ITutorialStage. Each beat
 * keeps input locked, animates or draws, shows a dialogue bubble, opens input to specific cards
 * and awaits the player's action before locking again. Every delay and wait takes the caller's
 * token, so cancellation aborts at the next await and leaves restoration to the caller. Normal
 * play is handed back only after the last beat.
 */
using System.Threading;
using Cysharp.Threading.Tasks;

/// <summary>
/// The tutorial beat plan — a linear async script, not a state machine.
/// Input is locked and restricted per beat via the
/// <see cref="ITutorialStage"/> bindings; at the end the normal game is
/// resumed.
/// </summary>
public static class TutorialScript {

    private const float IntroDelaySeconds = 1f;

    private const float DrawSettleSeconds = 0.6f;

    /// <summary>
    /// Damage the enemy deals to the player's card in beat two, right before the heal prompt.
    /// </summary>
    private const int EnemyAttackDamage = 3;

    private const float HealPromptDelaySeconds = 1f;

    private const string FlashHealCardId = "flash_heal";

    private const float CorruptionRevealDelaySeconds = 1f;

    /// <summary>
    /// Beat three pushes the corruption meter toward this 0-to-1 fraction using 12 projectiles
    /// spaced 0.15 s apart.
    /// </summary>
    private const float CorruptionTarget01 = 0.5f;

    private const int CorruptionProjectileCount = 12;

    private const float CorruptionProjectileIntervalSeconds = 0.15f;

    private const float EnemyTauntSeconds = 5f;

    private const string RufusCardId = "rufus";

    private const float RufusMeowSeconds = 2f;

    private const float RitualWaitSeconds = 5f;


    public static async UniTask RunAsync(ITutorialStage stage, TutorialDialogue dialogue, CancellationToken ct) {
        // Input stays locked from the start; each beat opens it only to the cards it names.
        stage.LockInput();

        await UniTask.Delay(System.TimeSpan.FromSeconds(IntroDelaySeconds),
                            cancellationToken: ct);

        await stage.AnimateBoardAsync(false, ct);

        // Beat 1: draw the player's own card and wait for it to be played.
        UniTask<CardInstance> youDrawn = stage.WaitForCardDrawnAsync(ct);
        // The draw-wait task is created before the draw so the drawn event is already being
        // listened for; awaiting it afterwards completes once the card arrives. The same order is
        // used for the heal and Rufus draws.
        CardInstance you = stage.DrawPlayerToHand();
        await youDrawn;
        // Pauses 0.6 s after each draw before a bubble is attached to the new card.
        await UniTask.Delay(System.TimeSpan.FromSeconds(DrawSettleSeconds),
                            cancellationToken: ct);

        stage.ShowMessage(you, dialogue.Intro);
        stage.RestrictInputTo(new[] { you });
        // The hover binding is disposed when the play completes or the wait is cancelled, so its
        // feedback never outlasts the beat.
        using (stage.BindHoverFeedback(you, dialogue.Intro)) {
            await stage.WaitForCardPlayedAsync(you, ct);
        }

        // Hover stays off on the player's card until the script's ending turns it back on.
        stage.SetHoverEnabled(you, false);
        stage.LockInput();
        stage.HideMessage();

        // Beat 2: the enemy appears and attacks; the player heals.
        await stage.AnimateBoardAsync(true, ct);
        await stage.RevealEnemyAsync(ct);
        await stage.EnemyAttackHeroAsync(EnemyAttackDamage, ct);

        await UniTask.Delay(System.TimeSpan.FromSeconds(HealPromptDelaySeconds),
                            cancellationToken: ct);

        stage.ShowMessage(you, dialogue.HealPrompt);
        UniTask<CardInstance> healDrawn = stage.WaitForCardDrawnAsync(ct);
        CardInstance heal = stage.DrawFreeCardToHand(FlashHealCardId);
        await healDrawn;
        await UniTask.Delay(System.TimeSpan.FromSeconds(DrawSettleSeconds),
                            cancellationToken: ct);

        stage.RestrictInputTo(new[] { heal, you });
        // Both the heal and the player's card take input; the TargetPrompt binding lasts only
        // until the heal cast is observed.
        using (stage.BindHoverMessage(heal, you, dialogue.TargetPrompt)) {
            await stage.WaitForSpellCastAsync(heal, ct);
        }

        stage.LockInput();
        stage.HideMessage();

        // Beat 3: the enemy channels corruption, then taunts.
        await UniTask.Delay(System.TimeSpan.FromSeconds(CorruptionRevealDelaySeconds),
                            cancellationToken: ct);
        // The meter appears one second before the channel starts filling it.
        stage.ShowCorruptionMeter();

        await stage.EnemyChannelCorruptionAsync(CorruptionTarget01, CorruptionProjectileCount,
                                                CorruptionProjectileIntervalSeconds, ct);
        // This bubble is anchored to the enemy card rather than the player's.
        stage.ShowMessage(stage.EnemyCard, dialogue.EnemyTaunt);
        await UniTask.Delay(System.TimeSpan.FromSeconds(EnemyTauntSeconds),
                            cancellationToken: ct);
        stage.HideMessage();

        // Beat 4: Rufus.
        UniTask<CardInstance> rufusDrawn = stage.WaitForCardDrawnAsync(ct);
        CardInstance rufus = stage.DrawFreeCardToHand(RufusCardId);
        await rufusDrawn;
        await UniTask.Delay(System.TimeSpan.FromSeconds(DrawSettleSeconds),
                            cancellationToken: ct);

        stage.ShowMessage(you, dialogue.RufusIntro);

        // Only Rufus is live, only its play is accepted.
        stage.RestrictInputTo(new[] { rufus });
        using (stage.BindHoverFeedback(rufus, you, dialogue.RufusPlayPrompt)) {
            await stage.WaitForCardPlayedAsync(rufus, ct);
        }

        stage.LockInput();
        stage.HideMessage();

        stage.ShowMessage(rufus, dialogue.RufusMeow);
        // Triggers one Rufus interval by hand while its meow bubble stays up for two seconds.
        stage.TriggerCardInterval(rufus);
        await UniTask.Delay(System.TimeSpan.FromSeconds(RufusMeowSeconds),
                            cancellationToken: ct);
        stage.HideMessage();

        // Beat 5: fragments reveal, then go to the deck.
        await stage.RevealFragmentsAsync(ct);
        // Shown below the player's card, unlike the other prompts, and held for five seconds.
        stage.ShowMessageBelow(you, dialogue.RitualPrompt);
        await UniTask.Delay(System.TimeSpan.FromSeconds(RitualWaitSeconds),
                            cancellationToken: ct);
        stage.HideMessage();

        await stage.SendFragmentsToDeckAsync(ct);

        // After the fragments reach the deck, one card is drawn from it.
        stage.DrawFromDeck(1);

        // Hand the level back to normal play.
        stage.ShowManaCounter();
        stage.ResumeManaRegen();
        stage.GoLive();
        stage.SetHoverEnabled(you, true);
        stage.Unlock();

        // Enemy clock and ally intervals resume only after input is unlocked; the director's
        // Teardown repeats these calls.
        stage.SuspendEnemyClock(false);
        stage.SuspendAllyIntervals(false);
    }
}
