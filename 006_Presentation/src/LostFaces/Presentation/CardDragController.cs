/*
 * Turns card pointer events into hover, press, hold and drag states, and moves the dragged card
 * each frame. Input events update the hovered, focused and dragged cards and push visual states
 * into each CardView. Level start and end swap the active drag mode between the battle mode and
 * the no-drag mode, and each swap resets any interaction. While a card is dragged, Tick eases it
 * toward the pointer and asks the active mode for a drop preview. Letting go resolves the drop
 * through the mode and right click cancels it; both then return the card to Idle.
 */
using System;
using R3;
using Norvatia.DI;
using UnityEngine;

namespace LostFaces.Presentation
{
  public sealed class CardDragController : IDisposable
  {
    private readonly CompositeDisposable _disposables = new CompositeDisposable();

    [Inject] private CardInputService _cardInputService;
    [Inject] private LevelService _levelService;
    [Inject] private LevelCardDragMode _battleCardDragMode;
    [Inject] private NoDragMode _noDragMode;
    [Inject] private CardAnimationsConfig _config;

    /// <summary>
    /// Starts as the no-drag mode. Every drop preview, begin, resolve and cancel goes through
    /// whichever mode is set here.
    /// </summary>
    private ICardDragMode _activeMode;

    private CardView _hoveredCard;
    /// <summary>
    /// The focused card is the one last tapped (pressed) and the hovered card is the one under the
    /// mouse. They can be the same card, which the hover and cancel logic check for.
    /// </summary>
    private CardView _focusedCard;
    private Vector3 _dragOffset;
    /// <summary>
    /// False by default, so input handlers ignore events until SetDragActive(true).
    /// </summary>
    private bool _canDrag;
    /// <summary>
    /// Set by a hold on the pressed card. It decides whether release returns that card to Idle or
    /// Focused, and it is cleared on release and at drag start.
    /// </summary>
    private bool _holdingCard;

    public Vector3 DragStartPosition { get; private set; }
    public Vector3 DragStartLocalScale { get; private set; }
    public bool DraggedFarEnough { get; private set; }
    public CardView DraggedCard { get; private set; }
    public float CanDropDistance => _config.dragDropDistance;
    /// <summary>
    /// While true, Tick stops moving the card but still updates the drop preview.
    /// </summary>
    public bool IsTargeting { get; set; }

    /// <summary>
    /// Every subscription, including the per-frame Tick, is added to _disposables so Dispose ends
    /// them all.
    /// </summary>
    [Inject]
    private void Initialize()
    {
      _activeMode = _noDragMode;

      _levelService.OnLevelStarted.Subscribe(_ => EnterBattleMode()).AddTo(_disposables);
      _levelService.OnLevelEnded.Subscribe(_ => ExitBattleMode()).AddTo(_disposables);

      _cardInputService.OnTouchTapCard.Subscribe(OnTouchTap).AddTo(_disposables);
      _cardInputService.OnTouchReleaseCard.Subscribe(OnTouchRelease).AddTo(_disposables);
      _cardInputService.OnTouchHold.Subscribe(OnTouchHold).AddTo(_disposables);
      _cardInputService.OnDragCard.Subscribe(OnDraggedCardChanged).AddTo(_disposables);
      _cardInputService.MouseOnCard.Subscribe(OnMouseHoveredCard).AddTo(_disposables);
      _cardInputService.OnRightClickPressed.Subscribe(_ => OnRightClickPressed()).AddTo(_disposables);

      Observable.EveryUpdate().Subscribe(_ => Tick()).AddTo(_disposables);
    }

    public void Dispose()
    {
      _disposables.Dispose();
    }

    // Dragging is off when a boss scene or a level outcome disables it.
    // Any card in a pointer state falls back to rest — never mid-drag.
    public void SetDragActive(bool active)
    {
      _canDrag = active;
      if (!active)
        CancelInteraction();
    }

    /// <summary>
    /// The glow is updated only on a change, so callers can set this every frame.
    /// </summary>
    public void SetDraggedFarEnough(bool value)
    {
      if (value == DraggedFarEnough)
        return;

      DraggedFarEnough = value;
      if (DraggedCard != null)
        DraggedCard.UpdateDropableGlow(DraggedFarEnough);
    }

    private void EnterBattleMode()
    {
      _activeMode = _battleCardDragMode;
      CancelInteraction();
    }

    private void ExitBattleMode()
    {
      _activeMode = _noDragMode;
      CancelInteraction();
    }

    /// <summary>
    /// Returns every tracked card to Idle and clears all drag state without asking the active mode
    /// to resolve or cancel, so no drop takes place.
    /// </summary>
    private void CancelInteraction()
    {
      if (DraggedCard != null)
      {
        DraggedCard.UpdateDropableGlow(false);
        DraggedCard.UpdateVisualState(CardVisualState.Idle);
        DraggedCard = null;
      }
      // Skipped when the hovered card is also focused, because the next block resets it.
      if (_hoveredCard != null && _hoveredCard != _focusedCard)
      {
        _hoveredCard.UpdateVisualState(CardVisualState.Idle);
      }
      if (_focusedCard != null)
      {
        _focusedCard.UpdateVisualState(CardVisualState.Idle);
        _focusedCard = null;
      }
      _hoveredCard = null;
      DragStartPosition = default;
      DragStartLocalScale = default;
      DraggedFarEnough = false;
      IsTargeting = false;
    }

    private void Tick()
    {
      if (DraggedCard == null)
        return;

      Vector3 pointer = _cardInputService.PointerWorldPosition.Value;

      if (!IsTargeting)
      {
        Vector3 delta = pointer + _dragOffset - DraggedCard.transform.position;
        // Gaps under 0.01 units (0.0001 squared) are left alone.
        if (delta.sqrMagnitude > 0.0001f)
          DraggedCard.transform.position += delta * Mathf.Min(1f, _config.dragFollowSpeed * Time.deltaTime);
      }

      _activeMode.UpdateDropPreview(this, pointer);
    }

    private void OnMouseHoveredCard(CardView card)
    {
      if (!_canDrag) return;

      if (DraggedCard != null)
        return;

      // A spell committed to be cast is shown elsewhere; a pointer held
      // still over its card does not bring it back.
      if (card != null && card.HoverSuppressed)
        card = null;

      if (_hoveredCard != null && _hoveredCard != card)
      {
        _hoveredCard.UpdateVisualState(CardVisualState.Idle);
      }
      // A card already pressed keeps its state rather than being set to Focused by hover.
      if (card != null && card != _focusedCard)
      {
        card.UpdateVisualState(CardVisualState.Focused);
      }
      _hoveredCard = card;
    }

    /// <summary>
    /// Tapping a draggable card presses it and returns any other pressed card to Idle. Tapping a
    /// non-draggable card or empty space releases the current one.
    /// </summary>
    private void OnTouchTap(CardView card)
    {
      if (!_canDrag) return;

      if (card != null && !card.IsDraggable)
        card = null;

      if (card != null)
      {
        if (_focusedCard != null && _focusedCard != card)
        {
          _focusedCard.UpdateVisualState(CardVisualState.Idle);
        }
        _focusedCard = card;
        _focusedCard.UpdateVisualState(CardVisualState.Pressed);
      }
      else
      {
        if (_focusedCard != null)
        {
          _focusedCard.UpdateVisualState(CardVisualState.Idle);
          _focusedCard = null;
        }
      }
    }

    /// <summary>
    /// After a hold the card drops back to Idle; after a plain tap it stays Focused.
    /// </summary>
    private void OnTouchRelease(CardView card)
    {
      if (!_canDrag) return;
      if (_focusedCard != null)
      {
        if (_holdingCard)
        {
          _focusedCard.UpdateVisualState(CardVisualState.Idle);
        }
        else
        {
          _focusedCard.UpdateVisualState(CardVisualState.Focused);
        }
      }
      _holdingCard = false;
    }

    private void OnTouchHold(CardView card)
    {
      if (!_canDrag) return;

      if (card != null && !card.IsDraggable)
        return;

      // Only a hold on the card already pressed by the tap plops it and marks the hold.
      if (card != null && card == _focusedCard)
      {
        _focusedCard.PlopAnimation();
        _holdingCard = true;
      }
    }

    private void OnDraggedCardChanged(CardView card)
    {
      // The only way out of a drag is letting go. Without this the open drag
      // gate would start a new drag on the next pointer touch a card.
      if (card == null && DraggedCard != null)
        EndDrag();

      // A drag starts only when none is running, so another card reported mid-drag is ignored.
      if (card != null && DraggedCard == null)
      {
        StartDrag(card);
      }
    }

    private void StartDrag(CardView card)
    {
      if (!_canDrag) return;
      if (!card.IsDraggable)
        return;

      _holdingCard = false;
      DraggedCard = card;
      DraggedFarEnough = false;
      DragStartLocalScale = card.transform.localScale;
      if (_focusedCard == card)
      {
        _focusedCard = null;
      }

      // The visual root carries hover lift, idle float and fan tilt, which the Dragged state
      // zeroes. The card transform is shifted by that difference and given the old angle, so the
      // card stays exactly where it appeared on screen.
      Transform visual = card.visualRoot.transform;
      Vector3 visualPos = visual.position;
      float visualAngle = visual.localEulerAngles.z;
      card.UpdateVisualState(CardVisualState.Dragged);
      Vector3 offsetToVisualPosition = visualPos - visual.position;
      card.transform.position += offsetToVisualPosition;
      card.transform.eulerAngles = new Vector3(0, 0, visualAngle);

      DragStartPosition = card.transform.position;
      // Grab offset: the pointer keeps its spot on the card instead of the card's centre jumping
      // to it.
      _dragOffset = DragStartPosition - _cardInputService.PointerWorldPosition.Value;

      _activeMode.BeginDrag(this);
    }

    private void EndDrag()
    {
      // If dragging was turned off, SetDragActive(false) already cleared the drag, so nothing is
      // resolved here.
      if (!_canDrag) return;
      _activeMode.ResolveDrop(this);
      FinishDrag();
    }

    private void OnRightClickPressed()
    {
      if (!_canDrag) return;
      if (DraggedCard == null)
        return;

      _activeMode.CancelDrag(this);
      FinishDrag();
    }

    private void FinishDrag()
    {
      // A card already disappearing keeps its state. Any other card loses the drop glow and goes
      // Idle.
      if (DraggedCard != null && !DraggedCard.IsDisappearing)
      {
        DraggedCard.UpdateDropableGlow(false);
        DraggedCard.UpdateVisualState(CardVisualState.Idle);
      }

      DraggedCard = null;
      DraggedFarEnough = false;
      IsTargeting = false;
    }
  }
}
