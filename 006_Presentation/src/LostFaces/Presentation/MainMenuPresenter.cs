/*
 * Wires the main menu: on injection it sets which optional buttons are visible, routes each button
 * to a presenter or a game transition, and starts the fade from black without awaiting it.
 * Visibility is computed only here, so later changes to level or profile state do not show until
 * this runs again.
 */
using System;
using Cysharp.Threading.Tasks;
using R3;
using Norvatia.DI;
using UnityEngine;

namespace LostFaces.Presentation
{
    public class MainMenuPresenter : IDisposable
    {
        [Inject] private MainMenuView _view;
        [Inject] private GameTransitions _gameTransitions;
        [Inject] private GameConfig _gameConfig;
        [Inject] private LevelState _levelState;
        [Inject] private ScreenFader _screenFader;
        [Inject] private ChapterSelectPresenter _chapterSelectPresenter;
        [Inject] private DeckEditorPresenter _deckEditorPresenter;
        [Inject] private ProfilesPresenter _profilesPresenter;
        [Inject] private SaveProfileService _saveProfiles;
        [Inject] private GameState _gameState;
        [Inject] private DisplayTextPresenter _displayTextPresenter;

        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        
        [Inject]
        public void Initialize()
        {
            _view.SetContinueVisible(_levelState.HasOngoingLevel);
            _view.SetTutorialVisible(_gameConfig.TutorialLevel != null);
            // The profiles button appears only when save profiles are active and the tester
            // profile is not.
            _view.SetProfilesVisible(_saveProfiles.IsActive && !_saveProfiles.IsTesterActive);

            _view.OnStartGameClicked.Subscribe(_ => StartNewGame()).AddTo(_disposables);
            _view.OnContinueClicked.Subscribe(_ => ContinueGame()).AddTo(_disposables);
            _view.OnTutorialClicked.Subscribe(_ => StartTutorial()).AddTo(_disposables);
            _view.OnQuitClicked.Subscribe(_ => QuitGame()).AddTo(_disposables);
            _view.OnDeckEditorClicked.Subscribe(_ => OpenDeckEditor()).AddTo(_disposables);
            _view.OnProfilesClicked.Subscribe(_ => OpenProfiles()).AddTo(_disposables);
            // Forget lets the fade run in the background; the subscriptions above are already live
            // while it plays.
            _screenFader.FadeFromBlackAsync().Forget();

            // A pending corruption choice is opened over the menu right away.
            if (_gameState.HasPendingCorruptionChoice)
                _displayTextPresenter.OpenCorruptionChoice();
        }

        public void Dispose() => _disposables.Dispose();

        private void StartNewGame() => _chapterSelectPresenter.Open();
        private void OpenDeckEditor() => _deckEditorPresenter.Open();
        private void OpenProfiles() => _profilesPresenter.Open();

        private void ContinueGame()
        {
            // Rechecks the ongoing level at click time instead of relying on the visibility set at
            // start.
            if (!_levelState.HasOngoingLevel) return;
            _gameTransitions.ResumeLevelAsync().Forget();
        }

        private void StartTutorial()
        {
            // Not awaited, so the handler returns at once.
            _gameTransitions.StartLevelAsync(_gameConfig.TutorialLevel, true).Forget();
        }

        private void QuitGame() => UnityEngine.Application.Quit();
    }
}
