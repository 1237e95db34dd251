/*
 * Queues the overlay and card-clearing animations that mark the start and end of each level,
 * driven by LevelService's started and ended streams. The first level start only fades in from
 * dark, and later starts queue a shadow sweep and then clear every card view. Victory clears the
 * lanes and cards before opening the end screen. Defeat polls each frame until the lane animator
 * is idle before showing it. Every subscription, the poll included, lives in one
 * CompositeDisposable that Dispose releases.
 */
using System;
using LostFaces.Application;
using LostFaces.Domain;
using R3;
using Norvatia.DI;

public sealed class PhaseTransitionAnimationService : IDisposable
{
    [Inject] LevelService _levelService;
    [Inject] CardViewsService _cardViews;
    [Inject] OverlayView _overlayView;
    [Inject] DisplayTextPresenter _displayTextPresenter;
    [Inject] LaneAnimator _lanes;
    [Inject] AnimationQueueService _queue;

    readonly CompositeDisposable _disposables = new CompositeDisposable();
    /// <summary>
    /// Set to false on the first level start and never reset, so only the very first level gets the
    /// dark fade.
    /// </summary>
    bool _firstStart = true;
    const float shadowSweepDuration = 1.5f;

    [Inject]
    public void Initialize()
    {
        _levelService.OnLevelStarted.Subscribe(_ => OnLevelStarted()).AddTo(_disposables);
        _levelService.OnLevelEnded.Subscribe(OnLevelEnded).AddTo(_disposables);
    }

    void OnLevelStarted()
    {
        _lanes.Clear();
        if (_firstStart)
        {
            _firstStart = false;
            _queue.Append(() => _overlayView.DarkFadeAnimation(1.0f), 0.75f);
        }
        else
        {
            _queue.Append(() => _overlayView.ShadowSweepAnimation(shadowSweepDuration), 0.75f);         
            _queue.Append(() => _cardViews.ClearAll(), 0.75f);
            
        }
    }

    void OnLevelEnded(LevelResult result)
    {
        switch (result)
        {
            case LevelResult.Victory:
                _lanes.Clear();
                _queue.Wait(0.5f);
                _queue.Append(() => _cardViews.ClearAll(), duration: 1f);
                _queue.Append(() => _displayTextPresenter.OpenLevelEnded(true, LevelEndReason.EnemyDied), 0f);
                break;
            case LevelResult.Defeat:
                // DefeatReason is read once, when the level ends, and carried into the poll
                // closure rather than read again when the lanes drain.
                ShowDefeatAfterAnimations(_levelService.DefeatReason);
                break;
        }
    }

    void ShowDefeatAfterAnimations(LevelEndReason reason)
    {
        // Poll until the lanes drain rather than subscribing once to a
        // known-last event.
        IDisposable poll = null;
        poll = Observable
            .EveryUpdate()
            .Subscribe(_ =>
            {
                if (_lanes.IsBusy) return;
                poll.Dispose();
                // The half-second wait is queued only once the lanes are idle, so it counts from
                // the end of the card animations.
                _queue.Wait(0.5f);
                _queue.Append(() => _displayTextPresenter.OpenLevelEnded(false, reason), 0f);
            });
        poll.AddTo(_disposables);
    }

    public void Dispose() => _disposables.Dispose();
}
