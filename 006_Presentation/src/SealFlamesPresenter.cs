/*
 * Keeps the row of seal flames in step with fragments collected under a
 * CollectFragmentsWinCondition. On level start, or when the level goes live, Reveal shows every
 * seal, lights one per fragment already in the graveyard and resets the _nextSeal cursor. Each
 * later move of the fragment card to the graveyard lights the next seal, after a projectile flight
 * from the player card's view when that view exists. Tutorial levels hide the seals at start and
 * ignore moves.
 */
using System;
using LostFaces.Application;
using LostFaces.Domain;
using R3;
using Norvatia.DI;
using UnityEngine;

// Lights the cell's seals as fragments are collected.
public sealed class SealFlamesPresenter : IDisposable
{
    readonly CompositeDisposable _disposables = new();

    [Inject] CommandExecutor _commandExecutor;
    [Inject] LevelService _levelService;
    [Inject] LevelState _levelState;
    [Inject] LevelDecorView _decorView;
    [Inject] CardViewsService _cardViews;
    [Inject] CombatVfxView _combatVfx;
    [Inject] GameConfig _gameConfig;

    /// <summary>
    /// Index of the next unlit seal, equal to the count lit so far; with 2 fragments collected,
    /// seals 0 and 1 are lit and this is 2.
    /// </summary>
    int _nextSeal;

    [Inject]
    void Initialize()
    {
        _levelService.OnLevelStarted.Subscribe(_ => OnLevelStarted()).AddTo(_disposables);
        _levelService.OnGoLive.Subscribe(_ => Reveal()).AddTo(_disposables);
        _commandExecutor.Commands<CardMoveCommand>().Subscribe(OnCardMoved).AddTo(_disposables);
    }

    void OnLevelStarted()
    {
        var seals = _decorView.SealFlames;
        if (seals == null)
            return;

        if (_levelState.IsTutorial)
        {
            foreach (var seal in seals)
                seal.gameObject.SetActive(false);
            return;
        }

        Reveal();
    }

    void Reveal()
    {
        var seals = _decorView.SealFlames;
        if (seals == null)
            return;

        _nextSeal = _levelState.WinCondition is CollectFragmentsWinCondition collect
            ? collect.CollectedCount(_levelState.Graveyard)
            : 0;
        for (int i = 0; i < seals.Length; i++)
        {
            seals[i].gameObject.SetActive(true);
            seals[i].SetLit(i < _nextSeal);
        }
    }

    void OnCardMoved(CardMoveCommand cmd)
    {
        if (_levelState.IsTutorial)
            return;

        if (cmd.ToZone != Zone.Graveyard)
            return;
        if (_levelState.WinCondition is not CollectFragmentsWinCondition collect)
            return;
        if (cmd.Target.Definition != collect.FragmentCard)
            return;

        var seals = _decorView.SealFlames;
        if (seals == null || _nextSeal >= seals.Length)
            return;

        // The post-increment claims the seal before the flight starts, so a second fragment
        // arriving mid-flight targets the following seal.
        var seal = seals[_nextSeal++];
        var fragmentView = _cardViews.TryGet(_levelState.PlayerCard);
        if (fragmentView == null)
        {
            seal.SetLit(true);
            return;
        }

        _combatVfx.FlySealProjectile(fragmentView.transform.position, seal.transform.position,
            _gameConfig.ProjectileTravelSeconds, () => seal.SetLit(true));
    }

    public void Dispose() => _disposables.Dispose();
}
