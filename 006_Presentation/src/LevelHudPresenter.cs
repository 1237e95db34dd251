using R3;
using Norvatia.DI;
using UnityEngine;

public sealed class LevelHudPresenter : System.IDisposable
{
    [Inject] private LevelState _levelState;
    [Inject] private LevelService _levelService;
    [Inject] private CorruptionMeterView _corruptionMeter;
    [Inject] private CardViewsService _cardViews;
    private readonly CompositeDisposable _disposables = new();
    private const float FreezeLerp = 6f;
    private float _frozenAmount;

    [Inject]
    private void Initialize()
    {
        _levelService.OnLevelStarted
            .Subscribe(_ => OnLevelStarted())
            .AddTo(_disposables);
        // The update stream ends when the meter object is destroyed, so Tick never touches a
        // destroyed meter.
        Observable.EveryUpdate(_corruptionMeter.destroyCancellationToken)
            .Subscribe(_ => Tick()).AddTo(_disposables);
    }

    private void OnLevelStarted()
    {
        var revealed = !_levelState.IsTutorial;
        _corruptionMeter.SetRevealed(revealed);
    }

    private void Tick()
    {
        _corruptionMeter.Render(true, _levelState.Corruption01, _levelState.MaxCorruption);

        // While the enemy is paused, enemy cards on the field are tinted as
        // frozen. The tint moves towards its target over about a sixth of a
        // second at each end rather than snapping on/off.
        var enemyState = _levelState.EnemyState;
        var targetFrozen = enemyState is { IsPaused: true } ? 1f : 0f;
        // At rate 6 per second, going from 0 to 1 takes about 0.17 s. The step scales with frame
        // time, so the timing does not depend on frame rate.
        _frozenAmount = Mathf.MoveTowards(_frozenAmount, targetFrozen, Time.deltaTime * FreezeLerp);

        foreach (var card in _levelState.Board)
        {
            if (card == null)
            {
                continue;
            }

            var view = _cardViews.TryGet(card);
            if (view == null)
            {
                continue;
            }

            // Hero cards and non-enemy cards never receive a frozen value, so they keep whatever
            // tint they had.
            if (card.Definition.School == CardSchool.Enemy && !card.IsHero())
            {
                view.SetFrozen(_frozenAmount);
            }

            // Smoke enter or exit is called every frame, so both methods must be cheap to repeat
            // in the same state.
            if (card.IsInvisible)
            {
                view.EnterSmoke();
            }
            else
            {
                view.ExitSmoke();
            }
        }
    }

    public void Dispose()
    {
        _disposables.Dispose();
    }
}
