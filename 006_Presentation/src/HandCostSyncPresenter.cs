/*
 * After each finished command execution, updates the mana counter and then every hand card's cost
 * display and playable glow from LevelState. Max mana is cached, so the counter is re-initialised
 * only when the value changes. Because the cache starts at -1, the first execution always
 * initialises it.
 */
using R3;
using Norvatia.DI;
using UnityEngine;

/// <summary>
/// Refreshes max mana and the cost display on every hand card (cost state + playable glow)
/// after any executed command. Kept separate from HandSpawnPresenter's card-spawning concerns.
/// </summary>
public sealed class HandCostSyncPresenter: System.IDisposable
{
    [Inject] private CommandExecutor _commandExecutor;
    [Inject] private LevelState _levelState;
    [Inject] private CardViewsService _cardViews;
    [Inject] private ManaCounterView _manaCounterView;

    private readonly CompositeDisposable _disposables = new();
    private int _lastMaxMana = -1;

    [Inject]
    public void Initialize()
    {
        _commandExecutor.OnExecutionFinished
            .Subscribe(_ =>
            {
                RefreshMaxMana();
                RefreshHandCosts();
            })
            .AddTo(_disposables);
    }

    public void Dispose()
    {
        _disposables.Dispose();
    }

    private void RefreshMaxMana()
    {
        int maxMana = _levelState.MaxMana;
        if (maxMana == _lastMaxMana)
        {
            return;
        }

        _lastMaxMana = maxMana;
        _manaCounterView.InitMaxMana(maxMana);
        _manaCounterView.UpdateMana(_levelState.Mana);
    }

    private void RefreshHandCosts()
    {
        foreach (CardInstance handCard in _levelState.Hand)
        {
            CardView view = _cardViews.TryGet(handCard);
            // Skips cards that have no view or whose view is not yet in the Hand zone, such as a
            // card still in Zone.None during the spawn flourish.
            if (view == null || view.CurrentZone != Zone.Hand)
            {
                continue;
            }

            view.ModifyStatAnimation(CardStat.Cost, handCard.Cost, handCard.GetCostState());
            view.UpdatePlayableGlow(IsPlayable(handCard));
        }
    }

    /// <summary>
    /// A card is playable only if it is affordable and not channelling. HandSpawnPresenter uses the
    /// same check for its glow.
    /// </summary>
    public bool IsPlayable(CardInstance card) => _levelState.CanAfford(card) && !card.IsChannelling;
}
