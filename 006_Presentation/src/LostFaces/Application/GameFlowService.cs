using System;
using System.Linq;
using Norvatia.DI;
using R3;

namespace LostFaces.Application
{
    /// <summary>
    /// Starts, resumes and leaves levels with the selected deck, and records each level's end.
    /// </summary>
    public class GameFlowService : IDisposable
    {
        [Inject] private LevelState _levelState;
        [Inject] private LevelService _levelService;
        [Inject] private GameState _gameState;
        [Inject] private LocalSaveService _saveService;
        [Inject] private PlayerDeckRepository _decks;

        private readonly CompositeDisposable _disposables = new();

        [Inject]
        public void Initialize()
        {
            _levelService.OnLevelEnded.Subscribe(OnLevelEnded).AddTo(_disposables);
        }

        public void Dispose() => _disposables.Dispose();

        /// <summary>
        /// The tutorial keeps the deck's order.
        /// </summary>
        public void PrepareLevel(LevelDefinition level, bool isTutorial)
        {
            var deck = _decks.Cards(_decks.Selected).Select(d => CardFactory.CreateInstance(d));
            _levelState.Reset(level, deck, !isTutorial, isTutorial);
        }

        public void StartLevel() => _levelService.Start();

        public void ResumeLevel() => _levelService.Resume();

        /// <summary>
        /// Leaves the running level: it is saved as it stands, so that Continue in the main menu resumes it.
        /// </summary>
        public void ClearAndSaveLevel()
        {
            _saveService.SaveLevel();
        }

        /// <summary>
        /// Marks the level ended at its first end event, so that the end is not reported again.
        /// </summary>
        private void OnLevelEnded(LevelResult result)
        {
            _levelState.MarkEnded();
            _gameState.RecordLevelResult(_levelState.LevelId, result);
            _saveService.SaveGame();
            _saveService.SaveLevel();
        }
    }
}
