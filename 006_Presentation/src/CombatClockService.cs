using System;
using R3;
using Norvatia.DI;
using UnityEngine;

/// <summary>
/// Drives the combat clock every frame while combat flows: from BeginCombatCommand on, while the
/// level is in progress, time runs and no discover choice is open.
/// </summary>
public sealed class CombatClockService : IDisposable
{
    [Inject] private CommandExecutor _executor;
    [Inject] private CombatTickService _tick;
    [Inject] private LevelState _levelState;
    [Inject] private ManaCounterView _manaCounter;
    [Inject] private DiscoverPopupView _discoverPopup;

    private readonly CompositeDisposable _disposables = new();
    private bool _combatBegun;

    public bool Flowing => _combatBegun && _levelState.IsInProgress && Time.timeScale > 0f && !_discoverPopup.IsOpen;

    [Inject]
    private void Initialize()
    {
        _executor.Commands<BeginCombatCommand>().Subscribe(_ => _combatBegun = true).AddTo(_disposables);
        Observable.EveryUpdate().Subscribe(_ => Tick()).AddTo(_disposables);
    }

    private void Tick()
    {
        if (!Flowing) return;
        float dt = Time.deltaTime;
        _tick.TickMana(dt);
        _tick.TickCardTimers(dt);
        _tick.TickScheduled(dt);
        _tick.TickCorruption(dt);
        _manaCounter.SetRefillProgress(_tick.ManaChargeProgress01);
    }

    public void Dispose() => _disposables.Dispose();
}
