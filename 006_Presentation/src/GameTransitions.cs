/*
 * Moves the game between the Level and Menu scenes, putting the game-flow calls in order around
 * each scene change.
 */
using Cysharp.Threading.Tasks;
using Norvatia.DI;
using UnityEngine;

public class GameTransitions
{
    [Inject] private GameFlowService _gameFlow;
    [Inject] private SceneFlowService _sceneFlow;
    [Inject] private LevelState _levelState;
    [Inject] private GameConfig _gameConfig;

    public async UniTask StartLevelAsync(LevelDefinition level, bool isTutorial = false)
    {
        // The level is prepared before its scene loads and is started only after the transition
        // has finished.
        _gameFlow.PrepareLevel(level, isTutorial);
        await _sceneFlow.TransitionAsync("Level");
        _gameFlow.StartLevel();
    }

    public async UniTask RestartLevelAsync()
    {
        var level = _levelState.CurrentLevel;
        // Tutorial mode is worked out again by comparing the current level with the configured
        // tutorial level.
        await StartLevelAsync(level, isTutorial: level == _gameConfig.TutorialLevel);
    }

    public async UniTask GoToMainMenuAsync()
    {
        _gameFlow.ClearAndSaveLevel();
        await _sceneFlow.TransitionAsync("Menu");
    }

    public async UniTask ResumeLevelAsync()
    {
        await _sceneFlow.TransitionAsync("Level");
        _gameFlow.ResumeLevel();
    }
}
