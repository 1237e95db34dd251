/*
 * Turns raw mouse or touch input into card events each frame, published as R3 observables, and
 * keeps the pointer's world position and the hovered card as reactive properties. Update picks one
 * device per frame, preferring the touchscreen when there is one, and passes its position and
 * button to a touch or mouse handler. Both handlers hit-test with a 2D ray and pick the topmost
 * card by sorting layer, then by sorting order. Press, drag, hold, tap and release are told apart
 * by the press position and time stored on the press frame, which later frames compare against.
 * RestrictTo narrows hit-testing to a given set of views and also keeps input running while a
 * popup is open.
 */
using System.Collections.Generic;
using R3;
using InputSystem = UnityEngine.InputSystem;
using UnityEngine;

public class CardInputService : MonoBehaviour
{
    [SerializeField] private UnityEngine.Camera raycastCamera;

    // Mouse Down vs Up gap
    [SerializeField] private float touchHoldThreshold = 0.15f;

    // Pixels jumping from start to current position
    [SerializeField] private float dragStartThreshold = 0.5f;

    /// <summary>
    /// Drag events carry the dragged card when the drag starts and null when it ends.
    /// </summary>
    private readonly Subject<CardView> _onDragCard = new();
    private readonly Subject<CardView> _onTouchTapCard = new();
    private readonly Subject<CardView> _onTouchReleaseCard = new();
    private readonly Subject<CardView> _onTouchHold = new();
    private readonly Subject<CardView> _onCardPressed = new();
    private readonly Subject<Unit> _onRightClickPressed = new();

    public ReactiveProperty<Vector3> PointerWorldPosition { get; } = new();
    public ReactiveProperty<CardView> MouseOnCard { get; } = new();

    public Observable<CardView> OnDragCard => _onDragCard;
    public Observable<CardView> OnTouchTapCard => _onTouchTapCard;
    public Observable<CardView> OnTouchReleaseCard => _onTouchReleaseCard;
    public Observable<CardView> OnTouchHold => _onTouchHold;
    public Observable<CardView> OnCardPressed => _onCardPressed;
    public Observable<Unit> OnRightClickPressed => _onRightClickPressed;

    /// <summary>
    /// Captured on the press frame; the drag threshold is measured from here in screen pixels.
    /// </summary>
    private Vector2 pressStartScreenPos;
    private float _touchHoldStartTime;
    /// <summary>
    /// dragStarted makes the drag event fire once per press. holdStarted makes the hold event fire
    /// once and is cleared when a drag begins.
    /// </summary>
    private bool dragStarted;
    private bool holdStarted;

    /// <summary>
    /// Buffer reused by every hit-test so that no new list is made per query.
    /// </summary>
    private readonly List<UnityEngine.RaycastHit2D> _raycastHits = new List<UnityEngine.RaycastHit2D>(16);

    // null means unrestricted.
    private HashSet<CardView> _restrictedViews;

    public void RestrictTo(IEnumerable<CardView> views)
    {
        // Copies the views into a new set, so later changes to the source do not alter the
        // restriction. Passing null has the same effect as ClearRestriction.
        _restrictedViews = views == null ? null : new HashSet<CardView>(views);
    }

    public void ClearRestriction()
    {
        _restrictedViews = null;
    }

    private void Update()
    {
        // With a popup open and no restriction, all pointer input is dropped and the drag and hold
        // flags are cleared. With a restriction set, the allowed cards still receive input under a
        // popup.
        if (Popup.IsAnyPopupOpened && _restrictedViews == null)
        {
            ResetInputState();
            return;
        }

        // A right click is reported whichever device handles the primary input below.
        if (InputSystem.Mouse.current != null && InputSystem.Mouse.current.rightButton.wasPressedThisFrame)
        {
            _onRightClickPressed.OnNext(Unit.Default);
        }

        // Touch takes priority: when a touchscreen exists, the mouse path is skipped for this
        // frame.
        if (InputSystem.Touchscreen.current != null)
        {
            HandleTouchInput(InputSystem.Touchscreen.current.primaryTouch.position.ReadValue(),
                InputSystem.Touchscreen.current.primaryTouch.press);
            return;
        }

        if (InputSystem.Mouse.current != null)
        {
            HandleMouseInput(InputSystem.Mouse.current.position.ReadValue(), InputSystem.Mouse.current.leftButton);
        }
    }

    private void HandleTouchInput(Vector2 pos, InputSystem.Controls.ButtonControl button)
    {
        PointerWorldPosition.Value = ScreenToWorld(pos);
        CardView cardView = GetCardAtScreenPosition(pos);

        if (button.wasPressedThisFrame)
        {
            _touchHoldStartTime = Time.unscaledTime;
            pressStartScreenPos = pos;
            dragStarted = false;
            // Hold is armed on every press, even on empty space, but it only fires while a card is
            // under the finger.
            holdStarted = true;
            if (cardView != null)
            {
                HapticFeedback.LightFeedback();
                _onCardPressed.OnNext(cardView);
            }
            // On touch, the tap fires at press time and carries null when nothing was hit; the
            // mouse path taps on release instead.
            _onTouchTapCard.OnNext(cardView);
            return;
        }

        // While a card is held, drag wins over hold on the same frame: starting a drag clears
        // holdStarted before the hold check reads it.
        if (button.isPressed && cardView != null && !dragStarted)
        {
            if (Vector2.Distance(pos, pressStartScreenPos) >= dragStartThreshold)
            {
                _onDragCard.OnNext(cardView);
                dragStarted = true;
                holdStarted = false;
            }

            // Example with the default 0.15s: a finger still inside the drag threshold after 0.2s
            // fires one hold event.
            if (Time.unscaledTime - _touchHoldStartTime > touchHoldThreshold && holdStarted)
            {
                _onTouchHold.OnNext(cardView);
                holdStarted = false;
                return;
            }
        }
        else if (button.wasReleasedThisFrame)
        {
            // After a drag, null closes it. Otherwise the card under the finger, which may be
            // null, gets a release event.
            if (dragStarted)
            {
                _onDragCard.OnNext(null);
            }
            else
                _onTouchReleaseCard.OnNext(cardView);

            ResetInputState();
        }
    }

    private void HandleMouseInput(Vector2 pos, InputSystem.Controls.ButtonControl button)
    {
        PointerWorldPosition.Value = ScreenToWorld(pos);
        CardView cardView = GetCardAtScreenPosition(pos);

        // Hover only updates while the button is up, so during a drag the last hovered card stays
        // set.
        if (!button.isPressed)
        {
            MouseOnCard.Value = cardView;
        }

        if (button.wasPressedThisFrame)
        {
            pressStartScreenPos = pos;
            dragStarted = false;
            if (cardView != null)
            {
                _onCardPressed.OnNext(cardView);
                // Pressing a card ends handling for this frame; no tap fires until release.
                return;
            }
        }
        else if (button.isPressed && cardView != null && !dragStarted)
        {
            if (Vector2.Distance(pos, pressStartScreenPos) >= dragStartThreshold)
            {
                _onDragCard.OnNext(cardView);
                dragStarted = true;
            }
        }
        else if (button.wasReleasedThisFrame)
        {
            if (dragStarted)
            {
                _onDragCard.OnNext(null);
            }
            else if (cardView != null)
            {
                // A click without a drag counts as a tap on the card under the pointer at release,
                // which may not be the card that was pressed.
                _onTouchTapCard.OnNext(cardView);
            }

            ResetInputState();
        }
    }

    private void ResetInputState()
    {
        dragStarted = false;
        holdStarted = false;
    }

    private Vector3 ScreenToWorld(Vector2 screenPos)
    {
        // Clamped to the camera's pixel rect, so a pointer outside the viewport maps to the
        // nearest edge.
        Rect pixelRect = raycastCamera.pixelRect;
        Vector2 clampedScreen = new Vector2(
            Mathf.Clamp(screenPos.x, pixelRect.xMin, pixelRect.xMax),
            Mathf.Clamp(screenPos.y, pixelRect.yMin, pixelRect.yMax)
        );

        // Uses the camera's distance to z = 0 as depth, so the result lies on that plane when the
        // camera faces along +z.
        float distance = -raycastCamera.transform.position.z;

        return raycastCamera.ScreenToWorldPoint(new Vector3(clampedScreen.x, clampedScreen.y, distance));
    }

    private CardView GetCardAtScreenPosition(Vector2 screenPosition)
    {
        int hitCount = UnityEngine.Physics2D.GetRayIntersection(
            raycastCamera.ScreenPointToRay(screenPosition),
            Mathf.Infinity,
            _raycastHits,
            UnityEngine.Physics2D.DefaultRaycastLayers);

        // Starting at int.MinValue lets any qualifying card win the first comparison.
        CardView topCard = null;
        int topLayer = int.MinValue;
        int topOrder = int.MinValue;

        for (int i = 0; i < hitCount; i++)
        {
            CardView candidate = _raycastHits[i].collider.GetComponent<CardView>();
            if (candidate == null || !candidate.gameObject.activeInHierarchy || candidate.IsDisappearing)
            {
                continue;
            }

            if (_restrictedViews != null && !_restrictedViews.Contains(candidate))
            {
                continue;
            }

            int layerValue = candidate.SortingLayerValue;
            int orderValue = candidate.SortingOrder;
            // When two hits tie on both layer and order, the earlier hit is kept, because an equal
            // order is skipped.
            if (layerValue < topLayer || (layerValue == topLayer && orderValue <= topOrder))
            {
                continue;
            }

            topLayer = layerValue;
            topOrder = orderValue;
            topCard = candidate;
        }

        _raycastHits.Clear();
        return topCard;
    }

    /// <summary>
    /// Uses the same device preference as Update and returns null when neither device exists.
    /// </summary>
    public CardView GetCardAtPointer()
    {
        Vector2 pointerPos;
        if (InputSystem.Touchscreen.current != null)
        {
            pointerPos = InputSystem.Touchscreen.current.primaryTouch.position.ReadValue();
        }
        else if (InputSystem.Mouse.current != null)
        {
            pointerPos = InputSystem.Mouse.current.position.ReadValue();
        }
        else
        {
            return null;
        }

        return GetCardAtScreenPosition(pointerPos);
    }
}
