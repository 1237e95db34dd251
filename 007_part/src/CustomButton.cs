/*
 * Turns pointer input into button events and press and hover animations. Input comes either from
 * the EventSystem handler callbacks or, when a 2D collider is assigned, from Update polling the
 * Input System mouse or touchscreen and hit-testing that collider. Both paths set the pointer
 * flags and then call the same Handle methods. Those methods emit on R3 subjects, toggle the
 * shadow and start animations, and they do nothing while Enabled is false. Dispose runs only once,
 * from OnDestroy or by hand, and kills tweens and disposes the subjects.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using R3;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class CustomButton : MonoBehaviour, IDisposable,
    UnityEngine.EventSystems.IPointerDownHandler,
    UnityEngine.EventSystems.IPointerClickHandler,
    UnityEngine.EventSystems.IPointerUpHandler,
    UnityEngine.EventSystems.IPointerEnterHandler,
    UnityEngine.EventSystems.IPointerExitHandler
{
    [SerializeField] private float pressDurationIn = 0.1f;
    [SerializeField] private float pressDurationOut = 0.1f;
    [SerializeField] private float pressScaleAmount = 0.95f;
    [SerializeField] private Vector2 pressMoveOffset = new Vector2(-2, -5);
    [SerializeField] private float pressOverlayOpacity = 0.5f;
    [SerializeField] private Color pressTextColor = Color.white;
    [SerializeField] private Color pressOverlayColor = Color.white;
    [SerializeField] private Ease pressEaseIn = Ease.OutQuad;
    [SerializeField] private Ease pressEaseOut = Ease.OutQuad;

    [SerializeField] private float hoverDurationIn = 0.1f;
    [SerializeField] private float hoverDurationOut = 0.1f;
    [SerializeField] private float hoverScaleAmount = 1.05f;
    [SerializeField] private float hoverOverlayOpacity = 0.5f;
    [SerializeField] private Color hoverTextColor = Color.white;
    [SerializeField] private Color hoverOverlayColor = Color.white;
    [SerializeField] private Ease hoverEaseIn = Ease.OutQuad;
    [SerializeField] private Ease hoverEaseOut = Ease.OutQuad;

    [SerializeField] private TextMeshProUGUI text;
    [SerializeField] private Transform root;
    [SerializeField] private Shadow shadow;
    [SerializeField] List<Image> overlays;
    [SerializeField] SpriteRenderer overlaySprite;
    [SerializeField] GameObject disabledOverlay;

    [SerializeField] Collider2D buttonCollider;

    [SerializeField] ButtonAnimationFlags pressAnimation;
    [SerializeField] ButtonAnimationFlags hoverAnimation;

    [SerializeField] bool disableShadowOnPress;
    [SerializeField] Vector2 hoverMoveOffset;

    public Subject<Unit> OnClickObservable { get; } = new();
    public Subject<Unit> OnPointerDownObservable { get; } = new();
    public Subject<Unit> OnPointerUpObservable { get; } = new();
    public Subject<Unit> OnPointerEnterObservable { get; } = new();
    public Subject<Unit> OnPointerExitObservable { get; } = new();

    bool _isPointerOver;
    bool _isPointerDown;
    /// <summary>
    /// Holds the pressed state from the previous polled frame. A press that starts off the collider
    /// and slides onto it therefore never counts as a press down.
    /// </summary>
    bool _wasPressed;
    bool _disposed;
    bool _enabled = true;

    Camera _cachedCamera;
    Sequence _pressSequence;
    Sequence _hoverSequence;
    Color _originalTextColor;
    /// <summary>
    /// Holds one entry per overlay index, with white for null slots, so the indices stay in line
    /// with overlays.
    /// </summary>
    List<Color> _originalOverlayColors;
    Color _originalOverlaySpriteColor;

    public bool Enabled
    {
        get => _enabled;
        set
        {
            _enabled = value;
            if (!_enabled)
            {
                // Undoes the press by calling ApplyAnimation directly, as HandlePointerUp does.
                // HandlePointerUp would return early now that _enabled is false. No up or click
                // event is emitted.
                if (_isPointerDown)
                {
                    _isPointerDown = false;
                    ApplyAnimation(pressAnimation, true, false);
                    if (disableShadowOnPress && shadow != null)
                    {
                        shadow.enabled = true;
                    }
                }

                // Undoes the hover animation the same way, without emitting an exit event.
                if (_isPointerOver)
                {
                    _isPointerOver = false;
                    ApplyAnimation(hoverAnimation, true, true);
                }
            }

            // Runs on every assignment, so enabling the button hides the overlay again.
            if (disabledOverlay != null)
            {
                disabledOverlay.SetActive(!value);
            }
        }
    }

    void Awake()
    {
        // The camera is read once here. If there is no main camera, sprite polling returns before
        // it touches any state.
        _cachedCamera = Camera.main;
        if (text != null)
        {
            _originalTextColor = text.color;
        }

        if (overlays != null)
        {
            _originalOverlayColors = new List<Color>();
            foreach (var overlay in overlays)
            {
                _originalOverlayColors.Add(overlay != null ? overlay.color : Color.white);
            }
        }

        if (overlaySprite != null)
        {
            _originalOverlaySpriteColor = overlaySprite.color;
        }
    }

    void OnDestroy()
    {
        Dispose();
    }

    public void Dispose()
    {
        // The guard makes a later call from OnDestroy a no-op after a manual Dispose.
        if (_disposed) return;
        _disposed = true;

        _pressSequence?.Kill();
        _hoverSequence?.Kill();

        root?.DOKill();
        if (overlays != null)
        {
            foreach (var overlay in overlays)
            {
                overlay?.DOKill();
            }
        }

        overlaySprite?.DOKill();
        text?.DOKill();

        OnClickObservable.Dispose();
        OnPointerDownObservable.Dispose();
        OnPointerUpObservable.Dispose();
        OnPointerEnterObservable.Dispose();
        OnPointerExitObservable.Dispose();
    }

    void Update()
    {
        // Without a collider, the button relies only on the EventSystem callbacks.
        if (buttonCollider != null)
        {
            HandleSpriteInput();
        }
    }

    void HandleSpriteInput()
    {
        UnityEngine.InputSystem.Controls.ButtonControl pressControl = null;
        Vector2 screenPosition = Vector2.zero;

        if (UnityEngine.InputSystem.Mouse.current != null)
        {
            pressControl = UnityEngine.InputSystem.Mouse.current.leftButton;
            screenPosition = UnityEngine.InputSystem.Mouse.current.position.ReadValue();
        }

        // Touch is checked after the mouse, so when both devices exist the touchscreen's primary
        // touch wins.
        if (UnityEngine.InputSystem.Touchscreen.current != null)
        {
            pressControl = UnityEngine.InputSystem.Touchscreen.current.primaryTouch.press;
            screenPosition = UnityEngine.InputSystem.Touchscreen.current.primaryTouch.position.ReadValue();
        }

        if (pressControl == null || _cachedCamera == null)
            return;

        // The depth is the camera's distance to the z = 0 plane. For example, a camera at z = -10
        // gives depth 10, and the point lands at z 0, where the collider is tested.
        Vector3 worldPos = _cachedCamera.ScreenToWorldPoint(new Vector3(
            screenPosition.x,
            screenPosition.y,
            -_cachedCamera.transform.position.z
        ));

        bool isOverCollider = buttonCollider.OverlapPoint(worldPos);

        UpdatePointerState(isOverCollider, pressControl.isPressed);
    }

    /// <summary>
    /// Compares the current hover and press state with the stored flags and raises events only on
    /// changes. Leaving the collider first fires exit, and it also releases a held press.
    /// </summary>
    void UpdatePointerState(bool isOver, bool isPressed)
    {
        if (isOver && !_isPointerOver)
        {
            _isPointerOver = true;
            HandlePointerEnter();
        }
        else if (!isOver && _isPointerOver)
        {
            _isPointerOver = false;
            HandlePointerExit();
            // A drag off the collider releases the press without a click.
            if (_isPointerDown)
            {
                _isPointerDown = false;
                HandlePointerUp();
            }
        }

        if (isOver)
        {
            // A press down needs a fresh press edge on this frame while over the collider.
            if (isPressed && !_isPointerDown && !_wasPressed)
            {
                _isPointerDown = true;
                HandlePointerDown();
            }
            else if (!isPressed && _isPointerDown)
            {
                _isPointerDown = false;
                HandlePointerUp();
                HandlePointerClick();
            }
        }

        // This is recorded every frame, even when not over the collider, so that press edges stay
        // accurate.
        _wasPressed = isPressed;
    }

    /// <summary>
    /// The EventSystem path depends on the EventSystem to decide clicks. The polled path raises
    /// clicks itself in UpdatePointerState.
    /// </summary>
    public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
    {
        HandlePointerClick();
    }

    public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
        _isPointerDown = true;
        HandlePointerDown();
    }

    public void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
    {
        _isPointerDown = false;
        HandlePointerUp();
    }

    public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
    {
        _isPointerOver = true;
        HandlePointerEnter();
    }

    public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
    {
        _isPointerOver = false;
        HandlePointerExit();
    }

    void HandlePointerClick()
    {
        if (!_enabled) return;
        OnClickObservable.OnNext(Unit.Default);
    }

    /// <summary>
    /// Fires haptics and the down event, hides the shadow if configured, then starts the press
    /// animation. HandlePointerUp reverses these steps.
    /// </summary>
    void HandlePointerDown()
    {
        if (!_enabled) return;
        HapticFeedback.LightFeedback();
        OnPointerDownObservable.OnNext(Unit.Default);
        if (disableShadowOnPress && shadow != null)
        {
            shadow.enabled = false;
        }

        ApplyAnimation(pressAnimation, false, false);
    }

    void HandlePointerUp()
    {
        if (!_enabled) return;
        OnPointerUpObservable.OnNext(Unit.Default);
        if (disableShadowOnPress && shadow != null)
        {
            shadow.enabled = true;
        }

        ApplyAnimation(pressAnimation, true, false);
    }

    /// <summary>
    /// Hover enter and exit mirror press down and up, but they use the hover animation flags.
    /// </summary>
    void HandlePointerEnter()
    {
        if (!_enabled) return;
        OnPointerEnterObservable.OnNext(Unit.Default);

        ApplyAnimation(hoverAnimation, false, true);
    }

    void HandlePointerExit()
    {
        if (!_enabled) return;
        OnPointerExitObservable.OnNext(Unit.Default);

        ApplyAnimation(hoverAnimation, true, true);
    }

    /// <summary>
    /// Requires the text field to be assigned.
    /// </summary>
    public void SetText(string str)
    {
        text.text = str;
    }
}
