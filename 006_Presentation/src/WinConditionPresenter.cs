/*
 * Polls the level state every frame and renders the current win condition's done and total counts.
 */
using System;
using R3;
using Norvatia.DI;

/// <summary>
/// Shows the progress of the level's win condition every frame; conditions without a count stay hidden.
/// </summary>
public sealed class WinConditionPresenter : IDisposable
{
    [Inject] private LevelState _levelState;
    [Inject] private WinConditionView _view;

    private readonly CompositeDisposable _disposables = new();

    [Inject]
    private void Initialize()
    {
        // The subscription ends when the view is destroyed or this presenter is disposed.
        Observable.EveryUpdate(_view.destroyCancellationToken).Subscribe(_ => Tick()).AddTo(_disposables);
    }

    private void Tick()
    {
        // An empty level id means no condition, which gives (0, 0) and a hidden view.
        var condition = string.IsNullOrEmpty(_levelState.LevelId) ? null : _levelState.WinCondition;
        (int done, int total) = condition switch
        {
            CollectFragmentsWinCondition c => (c.CollectedCount(_levelState.Graveyard), c.Total),
            DamageBossWinCondition d => (d.DealtCount(_levelState), d.Total),
            SurviveDurationWinCondition s => ((int)_levelState.CombatElapsedSeconds, (int)s.DurationSeconds),
            _ => (0, 0)
        };
        // Survival counts whole seconds, so 30.7 of 60 renders 30/60. The tutorial hides the view
        // whatever its condition.
        _view.Render(total > 0 && !_levelState.IsTutorial, done, total);
    }

    public void Dispose() => _disposables.Dispose();
}
