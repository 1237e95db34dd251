using System.Collections.Generic;
using R3;
using Norvatia.DI;
using UnityEngine;

/// <summary>
/// Puts cards INTO the hand for two commands:
/// 1. CardAddToHandCommand — summoned cards, optionally at given hand indices.
/// 2. DuplicateHandCommand — created duplicates.
/// Cost recalcs after any execution live in HandCostSyncPresenter.
/// Card views come from CardViewsService.GetOrCreate. The spawn flourish stays here: it is
/// an opening flourish, not a hand-layout reflow, so it does not live in HandView.
/// </summary>
public sealed class HandSpawnPresenter: System.IDisposable
{
    [Inject] private CommandExecutor _commandExecutor;
    [Inject] private HandCostSyncPresenter _costSync;
    [Inject] private CardViewsService _cardViews;
    [Inject] private HandView _handView;
    [Inject] private LaneAnimator _lanes;

    private readonly CompositeDisposable _disposables = new();

    [Inject]
    public void Initialize()
    {
        _commandExecutor.Commands<CardAddToHandCommand>()
            .Subscribe(cmd => SpawnCardsToHand(cmd.Summoned, cmd.SummonedIndices))
            .AddTo(_disposables);

        // Duplicates pass no indices, so each one is appended to the right end of the hand.
        _commandExecutor.Commands<DuplicateHandCommand>()
            .Subscribe(cmd => SpawnCardsToHand(cmd.Created, null))
            .AddTo(_disposables);
    }

    public void Dispose()
    {
        _disposables.Dispose();
    }

    private void SpawnCardsToHand(IReadOnlyList<CardInstance> cards, IReadOnlyList<int> indices)
    {
        // Fetch all views up front (synchronous, off the animation tween), then
        // place every card around the screen centre on the same frame and fan
        // them out together.
        var views = new List<CardView>(cards.Count);
        foreach (CardInstance card in cards)
        {
            CardView view = _cardViews.GetOrCreate(card);
            // Views stay hidden until the flourish step runs on the lane, so they don't flash in
            // at their old position.
            view.gameObject.SetActive(false);
            views.Add(view);
        }

        Vector3 center = GetFlourishCenter();
        // Centres the row on the screen with 2 units between cards; for 3 cards the offsets are
        // -2, 0 and 2.
        float startOffset = -(views.Count - 1) * 2f * 0.5f;

        AnimateHand(() =>
        {
            for (int i = 0; i < views.Count; i++)
            {
                CardView view = views[i];
                view.gameObject.SetActive(true);
                // Detaching to the scene root keeps the view outside the hand while it is laid out
                // by hand here, so HandView's layout does not move it yet.
                view.transform.SetParent(null, false);
                view.transform.position = center + (Vector3.right * (startOffset + i * 2f));
                view.transform.localScale = Vector3.one * 1.3f;
                view.SetZone(Zone.None);
                // Each card sorts one above the previous, so later cards draw on top during the
                // flourish.
                view.SetBaseSorting("Hud", order: 1 + i);
                view.AppearAnimation(i * 0.0125f, 0.0625f);
                view.UpdatePlayableGlow(_costSync.IsPlayable(cards[i]));
            }
        }, 0.25f);

        // Runs after the flourish's 0.25s lane slot
        AnimateHand(() =>
        {
            for (int i = 0; i < views.Count; i++)
            {
                // Reset scale so we don't stay enlarged from the flourish above (start scale:
                // 1.3f)
                CardView view = views[i];
                view.transform.localScale = Vector3.one;
                // An explicit index places the card at that slot rather than appended on the right
                _handView.AttachToHand(view, indices != null && indices.Count > i ? indices[i] : -1);
            }
        }, 0f);
    }

    // Centre of the screen projected onto the z=0 plane
    private Vector3 GetFlourishCenter()
    {
        Camera cam = Camera.main;
        if (cam == null)
        {
            return Vector3.zero;
        }

        // Distance from the camera to z=0, used as the depth for ScreenToWorldPoint so the point
        // lands on the card plane.
        float cardPlaneZ = -cam.transform.position.z;
        Vector3 viewportCenter = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, cardPlaneZ);
        return cam.ScreenToWorldPoint(viewportCenter);
    }

    // All hand presentation (spawn flourish, then layout) goes through LaneAnimator's Hand
    // lane so the steps run one after another.
    private void AnimateHand(System.Action action, float duration = 0f)
    {
        _lanes.Dispatch(LaneAnimator.HandLane, action, duration);
    }
}
