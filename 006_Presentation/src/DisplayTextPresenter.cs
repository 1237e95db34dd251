/*
 * Drives a single text popup through one set of button callbacks. Show stores the left, right and
 * background actions; a click clears them all, closes the popup and then runs the stored action.
 * The Open methods differ only in texts and actions, and a new Open replaces any callbacks still
 * pending.
 */
using System;
using Cysharp.Threading.Tasks;
using Norvatia.DI;
using R3;

/// <summary>
/// Drives the one text popup: each Open names the popup's texts and what its buttons do.
/// </summary>
public class DisplayTextPresenter : ISaveConflictResolver, IDisposable
{
    [Inject] private DisplayTextPopup _popup;
    [Inject] private GameTransitions _transitions;
    [Inject] private GameState _gameState;
    [Inject] private LocalSaveService _saveService;

    private readonly CompositeDisposable _disposables = new();
    private Action _onLeft, _onRight, _onBackground;

    [Inject]
    public void Initialize()
    {
        _popup.OnLeftClicked.Subscribe(_ => Answer(_onLeft)).AddTo(_disposables);
        _popup.OnRightClicked.Subscribe(_ => Answer(_onRight)).AddTo(_disposables);
        // With no background action, clicks outside the buttons are ignored, so the level-end and
        // save-conflict popups can only be answered by a button.
        _popup.OnBackgroundClicked.Subscribe(_ => { if (_onBackground != null) Answer(_onBackground); }).AddTo(_disposables);
    }

    public void Dispose() => _disposables.Dispose();

    public void OpenConfirmation(string message, Action onConfirm)
    {
        // The empty background action makes a click outside close the popup like Cancel, whose
        // null action only closes it.
        Show("Are you sure?", message, "Cancel", null, "Confirm", onConfirm, () => { });
    }

    public void OpenLevelIntro(string goalText, Action onAcknowledged)
    {
        Show("Goal", goalText, null, null, "OK", onAcknowledged, onAcknowledged);
    }

    public void OpenLevelEnded(bool victory, LevelEndReason reason)
    {
        // Any reason other than a hero or enemy death reads as a corruption takeover. The title
        // comes from victory alone.
        var text = reason switch
        {
            LevelEndReason.HeroDied => "Your hero has fallen.",
            LevelEndReason.EnemyDied => "The enemy is destroyed.",
            _ => "The corruption has taken over.",
        };
        Show(victory ? "Victory" : "Defeat", text,
            "Main Menu", () => _transitions.GoToMainMenuAsync().Forget(),
            "Restart", () => _transitions.RestartLevelAsync().Forget());
    }

    public void OpenCorruptionChoice()
    {
        Show("Corruption", "Purify the corruption, or absorb it?",
            "Purify", () => Choose(CorruptionChoice.Purify),
            "Absorb", () => Choose(CorruptionChoice.Absorb));
    }

    public async UniTask<bool> PreferCloudAsync(string profile)
    {
        bool? cloud = null;
        Show("Save conflict", $"The saves of '{profile}' on this device and in the cloud differ. Which to keep?",
            "This device", () => cloud = false, "Cloud", () => cloud = true);
        // Checks each frame until a button sets cloud: "Cloud" yields true, "This device" yields
        // false.
        await UniTask.WaitUntil(() => cloud.HasValue);
        return cloud.Value;
    }

    private void Choose(CorruptionChoice choice)
    {
        // The choice is applied before saving, so the save holds the resolved state.
        _gameState.ResolveCorruptionChoice(choice);
        _saveService.SaveGame();
    }

    private void Show(string title, string content, string left, Action onLeft, string right, Action onRight, Action onBackground = null)
    {
        _onLeft = onLeft;
        _onRight = onRight;
        _onBackground = onBackground;
        _popup.Show(title, content, left, right);
    }

    /// <summary>
    /// The popup closes before the answer runs, so an answer may open the popup again.
    /// </summary>
    private void Answer(Action action)
    {
        // Clearing before closing means a repeated click after the answer finds no action and only
        // closes the popup again.
        _onLeft = _onRight = _onBackground = null;
        _popup.Close();
        action?.Invoke();
    }
}
