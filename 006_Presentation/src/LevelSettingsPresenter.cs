/*
 * Runs the in-level settings popup: the overlay's settings button and the Escape key open it, and
 * it offers a return-to-main-menu action. While the popup is open, Time.timeScale is 0, which
 * pauses scaled-time gameplay until it closes.
 */
using R3;
using System;
using Cysharp.Threading.Tasks;
using Norvatia.DI;
using UnityEngine;
using UnityEngine.InputSystem;

public class LevelSettingsPresenter : IDisposable
{
    [Inject] private OverlayView _overlayView;
    [Inject] private LevelSettingsPopup _popup;
    [Inject] private GameFlowService _gameFlowService;
    [Inject] private GameTransitions _gameTransitions;
    [Inject] private DisplayTextPresenter _displayTextPresenter;

    private InputAction _escapeAction;
    private readonly CompositeDisposable _disposables = new();

    [Inject]
    public void Initialize()
    {
        _overlayView.OnSettingsClicked
            .Subscribe(_ => _popup.Open())
            .AddTo(_disposables);

        _popup.AddAction("Return to Main Menu")
              .Subscribe(_ => OnReturnToMainMenu())
              .AddTo(_disposables);

        _popup.OnOpenChanged
              .DistinctUntilChanged()
              .Subscribe(open => Time.timeScale = open ? 0f : 1f)
              .AddTo(_disposables);

        _escapeAction = new InputAction(binding: "<Keyboard>/escape");
        _escapeAction.performed += OnEscape;
        _escapeAction.Enable();
    }

    private void OnEscape(InputAction.CallbackContext context)
    {
        // Escape closes this popup if it is open, does nothing while any other popup is open, and
        // otherwise opens this one.
        if (_popup.IsOpen)
        {
            _popup.Close();
        }
        else if (Popup.IsAnyPopupOpened)
        {
            return;
        }
        else
        {
            _popup.Open();
        }
    }

    private void OnReturnToMainMenu()
    {
        _gameTransitions.GoToMainMenuAsync().Forget();
        // Closing right after the transition starts emits false, which sets the time scale back to
        // 1.
        _popup.Close();
    }

    public void Dispose()
    {
        _escapeAction?.Dispose();
        // Restores normal time in case the presenter is disposed while the popup is still open.
        Time.timeScale = 1f;
        _disposables.Dispose();
    }
}
