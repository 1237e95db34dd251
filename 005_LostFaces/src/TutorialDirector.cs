/*
 * Runs the tutorial only on levels flagged as tutorial. It hooks stage, executor and level-service
 * streams, starts the scripted sequence on the first mulligan resolution, shows a timed mana hint,
 * and restores normal play in Teardown however the script ends. One root token source parents
 * every async task, so Dispose cancels both the script and any hint timer.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using R3;
using Norvatia.DI;

/// <summary>
/// Owns the tutorial level. Starts the <see cref="TutorialScript"/> once the
/// first <see cref="ResolveMulliganCommand"/> is executed, shows a hint when
/// the player lacks mana, and restores the normal game when the script ends
/// or is cancelled.
/// </summary>
public sealed class TutorialDirector : IDisposable {

    [Inject] private ITutorialStage _stage;
    [Inject] private LevelState _levelState;
    [Inject] private CommandExecutor _executor;
    [Inject] private GameConfig _gameConfig;
    [Inject] private LevelService _levelService;

    private readonly CompositeDisposable _disposables = new CompositeDisposable();
    private readonly CancellationTokenSource _cts = new CancellationTokenSource();
    private CancellationTokenSource _manaHintCts;

    [Inject]
    private void Initialize() {
        // Non-tutorial levels subscribe to nothing, so Dispose only cancels unused token sources.
        if (!_levelState.IsTutorial) {
            return;
        }

        // Starting any card drag hides both the primary and the secondary bubble.
        _stage.OnCardDragStarted.Subscribe(_ => {
            _stage.HideMessage();
            _stage.HideSecondaryMessage();
        }).AddTo(_disposables);

        // The mulligan resolution is the script's start.
        _executor.Commands<ResolveMulliganCommand>().Take(1).Subscribe(_ => RunAsync(_cts.Token).Forget()).AddTo(_disposables);
        _levelService.OnNotEnoughMana.Subscribe(_ => ShowManaHint()).AddTo(_disposables);
    }

    private void ShowManaHint() {
        CardInstance hero = _levelState.PlayerCard;
        // Without a player card there is no anchor for the bubble, so the hint is skipped.
        if (hero == null) {
            return;
        }
        _stage.ShowMessage(hero, "Wait for mana to refill!");
        // Each call cancels the previous hide timer before starting a new one, so repeated
        // shortfalls keep the hint up for five seconds after the latest call.
        _manaHintCts?.Cancel();
        _manaHintCts?.Dispose();
        // Linked to the root token, so Dispose also stops a pending hide.
        _manaHintCts = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token);
        HideManaHintAsync(_manaHintCts.Token).Forget();
    }

    private async UniTask HideManaHintAsync(CancellationToken ct) {
        // A cancelled delay skips HideMessage, leaving the bubble to the newer hint or to
        // teardown.
        try {
            await UniTask.Delay(TimeSpan.FromSeconds(5), cancellationToken: ct);
            _stage.HideMessage();
        } catch (OperationCanceledException) {
        }
    }

    private async UniTask RunAsync(CancellationToken ct) {
        try {
            await TutorialScript.RunAsync(_stage, _gameConfig.TutorialDialogue, ct);
        } catch (OperationCanceledException) {
        } finally {
            // Runs after completion, cancellation or any other exception, undoing the restrictions
            // the script may have applied.
            Teardown();
        }
    }

    /// <summary>
    /// Reverses each stage change the script can make; the script's own ending already makes
    /// several of these calls, so each must be harmless when applied twice.
    /// </summary>
    private void Teardown() {
        _stage.HideMessage();
        _stage.HideSecondaryMessage();
        _stage.ShowBoards();
        _stage.SuspendEnemyClock(false);
        _stage.SuspendAllyIntervals(false);
        _stage.SetHoverEnabled(_levelState.PlayerCard, true);
        _stage.RevealEnemy();
        _stage.ShowManaCounter();
        _stage.ShowCorruptionMeter();
        _stage.ResumeManaRegen();
        _stage.Unlock();
    }

    /// <summary>
    /// Cancelling the root token stops the script at its next await, and RunAsync's finally block
    /// then restores the stage.
    /// </summary>
    public void Dispose() {
        _cts.Cancel();
        _cts.Dispose();
        _manaHintCts?.Cancel();
        _manaHintCts?.Dispose();
        _disposables.Dispose();
    }
}
