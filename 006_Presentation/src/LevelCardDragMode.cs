/*
 * Handles dragging hand cards during a level. BeginDrag marks the card as a ghost, records whether
 * it is affordable and tells the combat tick which card is held. Each frame, UpdateDropPreview
 * chooses between a board placement preview for characters, column aiming, and a targeting mode.
 * In targeting mode the card goes back into the hand and an arrow follows the pointer over
 * highlighted candidates. ResolveDrop or CancelDrag then plays the card through LevelService or
 * puts it back, clears previews and lays out the hand again. Drag state lives partly here (column
 * aim, highlights, hovered target, last affordability) and partly in the controller's IsTargeting
 * and DraggedFarEnough flags.
 */
using System.Collections.Generic;
using Norvatia.DI;
using UnityEngine;

public sealed class LevelCardDragMode : ICardDragMode
{
    [Inject]
    private HexBoardView _boardView;
    [Inject]
    private HandView _handView;
    [Inject]
    private LevelService _levelService;
    [Inject]
    private LevelState _levelState;
    [Inject]
    private BoardService _boardService;
    [Inject]
    private CardInputService _cardInputService;
    [Inject]
    private CardViewsService _cardViews;
    [Inject]
    private CombatTickService _combatTick;

    private TargetingArrowView _arrow;
    private CardView _targetingHoveredView;
    private readonly List<CardView> _highlightedTargets = new();
    private int _aimedColumn;
    private bool _hasColumnAim;
    /// <summary>
    /// Last seen affordability, so the playable glow flashes only when the card changes from
    /// unaffordable to affordable mid-drag.
    /// </summary>
    private bool _draggedAffordable;

    private TargetingArrowView Arrow
    {
        get
        {
            if (_arrow == null)
            {
                // The arrow is created on first use and cached for later drags.
                _arrow = TargetingArrowView.CreateRuntime();
                _arrow.SetColor(Color.cyan);
            }
            return _arrow;
        }
    }

    public void BeginDrag(CardDragController controller)
    {
        controller.DraggedCard.SetDragGhost(true);
        _draggedAffordable = _levelState.CanAfford(controller.DraggedCard.CardInstance);
        _combatTick.SetHeldCard(controller.DraggedCard.CardInstance);
    }

    public void UpdateDropPreview(CardDragController controller, Vector3 pointerWorldPosition)
    {
        UpdateHandDragPreview(controller, pointerWorldPosition);
    }

    public void ResolveDrop(CardDragController controller)
    {
        controller.DraggedCard.transform.localScale = controller.DragStartLocalScale;
        // Targeting takes priority: a targeting drop checks neither distance nor card type.
        if (controller.IsTargeting)
        {
            // Targeting is exited before resolving, so the arrow and highlights are gone whatever
            // the play result.
            ExitTargeting(controller);
            ResolveTargetingDrop(controller);
        }
        else if (!controller.DraggedFarEnough)
        {
            // A drop that was not dragged far enough puts the card back in the hand and clears the
            // ghost.
            ReturnDraggedCardToHand(controller);
        }
        else
        {
            var card = controller.DraggedCard.CardInstance;
            if (card.Definition.Type == CardType.Character)
            {
                ResolveCharacterDrop(controller, card);
            }
            else
            {
                ResolveSpellDrop(controller, card);
            }
        }

        // These cleanup steps run on every path, including a targeting drop with no card under the
        // pointer.
        _combatTick.SetHeldCard(null);
        _boardView.ClearPreview();
        _handView.ClearHandInsertionPreview();
        _handView.Layout();
    }

    public void CancelDrag(CardDragController controller)
    {
        // With no dragged card there is nothing to undo.
        if (controller.DraggedCard == null)
        {
            return;
        }

        if (controller.IsTargeting)
        {
            ExitTargeting(controller);
        }

        controller.DraggedCard.transform.localScale = controller.DragStartLocalScale;
        ReturnDraggedCardToHand(controller);

        _combatTick.SetHeldCard(null);
        _hasColumnAim = false;
        _boardView.ClearPreview();
        _handView.ClearHandInsertionPreview();
        _handView.Layout();
    }

    private void UpdateHandDragPreview(CardDragController controller, Vector3 pointerWorldPosition)
    {
        var card = controller.DraggedCard.CardInstance;
        // Characters never enter arrow targeting; they use board placement instead.
        var needsTarget = card.Definition.Type != CardType.Character && _levelService.RequiresTargetOnPlay(card);
        var affordable = _levelState.CanAfford(card);
        if (affordable && !_draggedAffordable)
        {
            controller.DraggedCard.FlashPlayableGlow();
        }
        _draggedAffordable = affordable;

        if (controller.IsTargeting)
        {
            Arrow.Show(controller.DraggedCard.transform.position, pointerWorldPosition);
            UpdateTargetingHover();
            return;
        }

        // Only upward movement counts: with CanDropDistance 2, a card raised 2.5 units qualifies,
        // and a card moved down does not.
        var canPlayFarEnough = (controller.DraggedCard.transform.position.y - controller.DragStartPosition.y) > controller.CanDropDistance;
        controller.SetDraggedFarEnough(canPlayFarEnough);

        if (card.Definition.Type == CardType.Character)
        {
            if (canPlayFarEnough)
            {
                controller.DraggedCard.SetBoardToken(true);
                _boardView.PreviewPlacement(pointerWorldPosition, false, _boardService.LegalPlacements(false));
            }
            else
            {
                controller.DraggedCard.SetBoardToken(false);
                _boardView.ClearPreview();
            }

            _handView.ClearHandInsertionPreview(controller.DraggedCard);
            return;
        }

        // Column spells are checked before generic targeting, so they never show the arrow.
        if (_levelService.RequiresColumnTargetOnPlay(card))
        {
            if (canPlayFarEnough && _boardView.TryGetColumn(pointerWorldPosition, out var col))
            {
                _aimedColumn = col;
                _hasColumnAim = true;
                _boardView.HighlightColumn(col);
            }
            else
            {
                _hasColumnAim = false;
                _boardView.ClearPreview();
            }

            _handView.ClearHandInsertionPreview(controller.DraggedCard);
            return;
        }

        // Once targeting starts, later frames take the IsTargeting branch above, so the card stays
        // in the hand regardless of distance until it is dropped or the drag is cancelled.
        if (canPlayFarEnough && needsTarget)
        {
            EnterTargeting(controller, pointerWorldPosition);
            return;
        }

        _handView.ClearHandInsertionPreview(controller.DraggedCard);
    }

    private void EnterTargeting(CardDragController controller, Vector3 pointerWorldPosition)
    {
        controller.IsTargeting = true;
        // The card returns to the hand at its original scale with idle visuals; from now on only
        // the arrow follows the pointer.
        controller.DraggedCard.transform.localScale = controller.DragStartLocalScale;
        controller.DraggedCard.UpdateVisualState(CardVisualState.Idle);
        _handView.ClearHandInsertionPreview();
        AttachDraggedToHand(controller);
        Arrow.Show(controller.DraggedCard.transform.position, pointerWorldPosition);
        HighlightEligibleTargets(controller.DraggedCard.CardInstance);
    }

    private void ExitTargeting(CardDragController controller)
    {
        controller.IsTargeting = false;
        Arrow.Hide();
        ClearTargetingHover();
        ClearTargetHighlights();
    }

    private void UpdateTargetingHover()
    {
        var hovered = _cardInputService.GetCardAtPointer();
        // Only cards highlighted as eligible can become the hovered target.
        var newTarget = hovered != null && _highlightedTargets.Contains(hovered) ? hovered : null;
        if (_targetingHoveredView == newTarget)
        {
            return;
        }

        if (_targetingHoveredView != null)
        {
            _targetingHoveredView.SetTargetableHovered(false);
        }

        _targetingHoveredView = newTarget;
        if (_targetingHoveredView != null)
        {
            _targetingHoveredView.SetTargetableHovered(true);
        }
    }

    private void ClearTargetingHover()
    {
        if (_targetingHoveredView != null)
        {
            _targetingHoveredView.SetTargetableHovered(false);
            _targetingHoveredView = null;
        }
    }

    private void HighlightEligibleTargets(CardInstance card)
    {
        var candidates = _levelService.GetTargetingCandidates(card);
        foreach (var candidate in candidates)
        {
            // GetOrCreate can bind a new view for a candidate that had none, so every candidate
            // with an instance gets a highlighted view.
            var view = GetViewForCard(candidate);
            if (view == null)
            {
                continue;
            }

            view.UpdateTargetableGlow(true);
            _highlightedTargets.Add(view);
        }
    }

    private void ClearTargetHighlights()
    {
        foreach (var view in _highlightedTargets)
        {
            // Highlighted views destroyed since then compare equal to null and are skipped.
            if (view != null)
            {
                view.UpdateTargetableGlow(false);
            }
        }
        _highlightedTargets.Clear();
    }

    private CardView GetViewForCard(CardInstance card)
    {
        if (card == null)
        {
            return null;
        }
        return _cardViews.GetOrCreate(card);
    }

    private void ResolveTargetingDrop(CardDragController controller)
    {
        var card = controller.DraggedCard.CardInstance;
        var targetView = _cardInputService.GetCardAtPointer();
        if (targetView == null)
        {
            // With no card under the pointer nothing is played, and the card stays in the hand
            // where EnterTargeting attached it.
            return;
        }

        _levelService.PlayCardWithTarget(card, targetView.CardInstance);
    }

    private void ResolveCharacterDrop(CardDragController controller, CardInstance card)
    {
        // TryConsumePlacement runs first; if it fails, PlayCard is never called and the card
        // goes back where it came from.
        if (_boardView.TryConsumePlacement(out var hex) && _levelService.PlayCard(card, hex))
        {
            // The placed character's view is attached to the board.
            _boardView.Attach(controller.DraggedCard, _levelState.Board);
        }
        else
        {
            AttachDraggedToHand(controller);
        }
    }

    private void ResolveSpellDrop(CardDragController controller, CardInstance card)
    {
        bool ok;
        if (_levelService.RequiresColumnTargetOnPlay(card))
        {
            // A column spell with no column aimed fails without calling LevelService.
            ok = _hasColumnAim && _levelService.PlayCardWithColumn(card, _aimedColumn);
        }
        else
        {
            ok = _levelService.PlayCard(card, null);
        }

        // The aim is cleared on every spell drop, so it cannot carry over into the next drag.
        _hasColumnAim = false;

        if (ok)
        {
            if (controller.DraggedCard != null)
            {
                // A played spell is detached from its parent and keeps its world position.
                controller.DraggedCard.transform.SetParent(null, true);
            }
        }
        else
        {
            ReturnDraggedCardToHand(controller);
        }
    }

    private void ReturnDraggedCardToHand(CardDragController controller)
    {
        controller.DraggedCard.SetDragGhost(false);
        AttachDraggedToHand(controller);
    }

    private void AttachDraggedToHand(CardDragController controller)
    {
        var hand = _levelState.Hand;
        // Stays -1 when the card is no longer in the hand state, such as a board card; that card
        // goes back to the board.
        var draggedIndex = -1;
        for (var i = 0; i < hand.Count; i++)
        {
            // The match is by reference, so a different instance with equal values does not match.
            if (ReferenceEquals(hand[i], controller.DraggedCard.CardInstance))
            {
                draggedIndex = i;
                break;
            }
        }

        if (draggedIndex < 0)
        {
            _boardView.Attach(controller.DraggedCard, _levelState.Board);
            return;
        }

        _handView.AttachToHand(
            controller.DraggedCard,
            draggedIndex);
    }
}
