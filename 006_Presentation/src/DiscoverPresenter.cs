/*
 * Listens for OpenDiscoverCommand and runs a pick-one-of-several choice. Opening spawns the
 * choices as a card fan using the popup's layout values, opens the popup, pauses the lanes,
 * disables dragging, limits input to the fanned views and subscribes to taps and hovers. A tap
 * maps the tapped view back to its choice by index, then undoes those steps and dismisses the
 * rejected cards. It then enqueues a ResolveDiscoverCommand carrying the pick, the rejects, the
 * owner and the cost mod. The _active fields track only one open discover at a time.
 */
using System;
using System.Collections.Generic;
using R3;
using Norvatia.DI;
using UnityEngine;

public class DiscoverPresenter : IDisposable
{
    private const float CardBaseScale = 1.3f;

    [Inject]
    private CommandExecutor _executor;

    [Inject]
    private LaneAnimator _lanes;

    [Inject]
    private DiscoverPopupView _popup;

    [Inject]
    private CardFanService _fan;

    [Inject]
    private CardInputService _input;

    [Inject]
    private CardDragController _drag;

    private readonly CompositeDisposable _disposables = new CompositeDisposable();

    private OpenDiscoverCommand _activeCommand;
    private List<CardView> _activeCardViews;
    private IDisposable _activeTapSubscription;
    private IDisposable _activeHoverSubscription;
    private CardView _hoveredCard;

    [Inject]
    public void Initialize()
    {
        _executor
            .Commands<OpenDiscoverCommand>()
            .Subscribe(OnDiscoverCommand)
            .AddTo(_disposables);
    }

    private void OnDiscoverCommand(OpenDiscoverCommand cmd)
    {
        // An empty choice list never opens the popup, so no resolve command follows.
        if (cmd.Choices.Count == 0) return;
        OpenPopup(cmd);
    }

    private void OpenPopup(OpenDiscoverCommand cmd)
    {
        _activeCommand = cmd;
        // OnCardTapped maps a tapped view back to its choice by its index in this list, so the
        // list order must match Choices.
        _activeCardViews = _fan.Spawn(
            cmd.Choices,
            _popup.CardOriginPosition,
            _popup.CardSpacing,
            _popup.CardSortingLayer,
            _popup.CardBaseSortingOrder,
            CardBaseScale);

        _popup.Open();

        _lanes.PauseAll();
        _drag.SetDragActive(false);

        _input.RestrictTo(_activeCardViews);

        _activeTapSubscription = _input.OnTouchTapCard.Subscribe(OnCardTapped);
        _activeHoverSubscription = _input.MouseOnCard.Subscribe(OnHoverChanged);
    }

    private void OnHoverChanged(CardView card)
    {
        if (_activeCardViews == null) return;

        // Hovering a card outside the fan counts as hovering nothing.
        var validHover = card != null && _activeCardViews.Contains(card) ? card : null;
        if (_hoveredCard == validHover)
        {
            return;
        }

        if (_hoveredCard != null)
        {
            _hoveredCard.SetHoveredGlow(false);
        }

        _hoveredCard = validHover;
        if (_hoveredCard != null)
        {
            _hoveredCard.SetHoveredGlow(true);
        }
    }

    private void OnCardTapped(CardView view)
    {
        if (view == null) return;

        int tappedIndex = _activeCardViews.IndexOf(view);
        // Taps on views that are not part of this fan are ignored.
        if (tappedIndex < 0) return;

        var picked = _activeCommand.Choices[tappedIndex];
        // For example, with three choices and a tap on index 1, picked is Choices[1] and rejected
        // holds Choices[0] and Choices[2].
        var rejected = new List<CardInstance>(_activeCommand.Choices.Count - 1);
        for (int i = 0; i < _activeCommand.Choices.Count; i++)
        {
            if (i != tappedIndex) rejected.Add(_activeCommand.Choices[i]);
        }

        _activeTapSubscription?.Dispose();
        _activeTapSubscription = null;
        _activeHoverSubscription?.Dispose();
        _activeHoverSubscription = null;
        if (_hoveredCard != null)
        {
            _hoveredCard.SetHoveredGlow(false);
            _hoveredCard = null;
        }

        foreach (var cv in _activeCardViews)
        {
            // Every fanned view, including the picked one, is reset to unit scale before the popup
            // closes.
            cv.transform.localScale = Vector3.one;
        }

        _popup.Close();
        _input.ClearRestriction();

        _fan.Dismiss(rejected);

        // Owner and cost mod are read before _activeCommand is cleared.
        var owner = _activeCommand.Owner;
        var costMod = _activeCommand.CostMod;
        _activeCommand = null;
        _activeCardViews = null;

        _drag.SetDragActive(true);
        _lanes.ResumeAll();

        // The resolve command is enqueued last, after input, dragging and the lanes have been
        // restored.
        _executor.EnqueueCommand(new ResolveDiscoverCommand(picked, rejected, owner, costMod));
    }

    public void Dispose()
    {
        // Releases the subscriptions of a discover that is still open when the presenter is
        // disposed.
        _activeTapSubscription?.Dispose();
        _activeHoverSubscription?.Dispose();
        _disposables.Dispose();
    }
}
