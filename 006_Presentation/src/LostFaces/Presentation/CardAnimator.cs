using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;

namespace LostFaces.Presentation
{
  /// <summary>
  /// Drives one card's visual tweens and its sorting. Every tween runs on the visual root or the
  /// shadow, so the card's own transform stays free for layout and drag.
  /// </summary>
  public sealed class CardAnimator
  {
    private readonly Transform _visualRoot;
    private readonly Transform _cardTransform;
    private readonly Transform _shadowRoot;
    private readonly SortingGroup _sortingGroup;
    private readonly CardAnimationsConfig _config;
    private readonly float _hoverScale;
    // Each card floats with its own phase, so the hand does not move in unison.
    private readonly float _floatTimeOffset = Random.Range(0f, 100f);

    /// <summary>
    /// The fan angle is kept so the idle float can rotate around it rather than overwrite it.
    /// </summary>
    private float _handFanAngle;
    private float _hoverYOffset;
    private Tween _handFanTween;
    private string _baseSortingLayer;
    private int _baseSortingOrder;
    private Camera _mainCamera;

    public CardAnimator(Transform visualRoot, Transform cardTransform, Transform shadowRoot,
      SortingGroup sortingGroup, CardAnimationsConfig config, float hoverScale)
    {
      _visualRoot = visualRoot;
      _cardTransform = cardTransform;
      _shadowRoot = shadowRoot;
      _sortingGroup = sortingGroup;
      _config = config;
      _hoverScale = hoverScale;
    }

    // Returns the animator to its neutral state, for a card being re-dealt.
    public void Reset()
    {
      // Tweens already running on the visual root are not killed here; only the fan tween is.
      _handFanTween?.Kill();
      _handFanAngle = 0f;
      _hoverYOffset = 0f;
      _visualRoot.localScale = Vector3.one;
      _visualRoot.localPosition = Vector3.zero;
      _visualRoot.localEulerAngles = Vector3.zero;
      _cardTransform.localScale = Vector3.one;
      _cardTransform.localEulerAngles = Vector3.zero;
    }

    // Arrival on the board: a landing pop bigger than the creature gets once
    // it settles there.
    public void BoardLand()
    {
      _visualRoot.DOKill();
      _visualRoot.DOScale(1f, 0.25f).From(1.25f).SetEase(Ease.OutBack);
    }

    // A plain pulse when the card's visible stats change: an attack
    // indicator appearing, or wounds going away.
    public void Bump()
    {
      // Complete, rather than kill, snaps any running punch to its end first, so stacked punches
      // do not leave the scale offset.
      _visualRoot.DOComplete();
      _visualRoot.DOPunchScale(Vector3.one * 0.2f, 0.25f, 8, 0.5f);
    }

    public void Buff()
    {
      // Complete, rather than kill, snaps any running scale tween to its end first, so a buff that
      // interrupts it punches from that end scale and does not leave the card mis-scaled.
      _visualRoot.DOComplete();
      _visualRoot.DOPunchScale(Vector3.one * _config.buffScaleAmount, _config.buffAnimationDuration, 0, 0f);
    }

    public void Plop()
    {
      _visualRoot.DOComplete();
      _visualRoot.DOPunchScale(Vector3.one * _config.plopPunchScale, _config.plopPunchDuration,
        _config.plopPunchScaleVibrato, _config.plopPunchScaleElasticity);
      _visualRoot.DOPunchRotation(Vector3.one * _config.plopPunchRotation, _config.plopPunchDuration,
        _config.plopPunchRotationVibrato, _config.plopPunchRotationElasticity);
    }

    public void AbilityPunch()
    {
      _visualRoot.DOComplete();
      _visualRoot.DOPunchScale(Vector3.one * _config.abilityPunchScale, _config.abilityPunchDuration,
        _config.abilityPunchScaleVibrato, _config.abilityPunchScaleElasticity);
      _visualRoot.DOPunchRotation(Vector3.one * _config.abilityPunchRotation, _config.abilityPunchDuration,
        _config.abilityPunchRotationVibrato, _config.abilityPunchRotationElasticity);
    }

    public void HoverScale(bool hovered)
    {
      _visualRoot.DOKill();
      _visualRoot.DOScale(hovered ? _hoverScale : 1f, 0.1f);
    }

    // Pop-in for a card appearing in hand.
    public void Appear(float delay, float duration)
    {
      _visualRoot.DOKill();
      // The card starts at zero scale during the delay, so it stays hidden until its pop begins.
      _visualRoot.localScale = Vector3.zero;
      _visualRoot.DOScale(Vector3.one, duration).SetDelay(delay).SetEase(Ease.OutBack);
    }

    // The fan: each card tilts toward the centre of the hand.
    public void SetHandFanRotation(float angle, float duration)
    {
      _handFanAngle = angle;
      _handFanTween?.Kill();
      // This shares the visual root with other tweens, so a later DOKill there also stops the fan.
      _handFanTween = _visualRoot.DOLocalRotate(new Vector3(0f, 0f, angle), duration)
        .SetEase(Ease.OutCubic);
    }

    public void ResetHandFanRotation()
    {
      _handFanAngle = 0f;
      _visualRoot.DOKill();
      _visualRoot.localEulerAngles = Vector3.zero;
    }

    public void SetBaseSorting(string layerName, int order)
    {
      _sortingGroup.sortingLayerName = layerName;
      _sortingGroup.sortingOrder = order;
      _baseSortingLayer = layerName;
      _baseSortingOrder = order;
    }

    public void ApplyVisualState(CardVisualState state, Zone zone)
    {
      // Every state starts by killing the root's tweens, so changing state cancels any running
      // punch or fan rotation.
      _visualRoot.DOKill();

      switch (state)
      {
        case CardVisualState.Idle:
          _hoverYOffset = 0f;
          _visualRoot.DOScale(1f, 0.05f);
          _visualRoot.DOLocalMove(Vector3.zero, 0.2f);
          // Idle returns the card to the sorting set by SetBaseSorting. Every other state
          // overrides that sorting.
          _sortingGroup.sortingOrder = _baseSortingOrder;
          _sortingGroup.sortingLayerName = _baseSortingLayer;
          break;

        case CardVisualState.Focused:
          if (zone == Zone.Board)
          {
            _visualRoot.DOScale(_config.hoveredBoardScale, 0.05f);
          }
          if (zone == Zone.Hand)
          {
            _hoverYOffset = _config.hoverYOffset;
            _visualRoot.DOScale(_config.hoveredHandScale, 0.05f)
              .From(_config.hoveredHandScale * 1.05f);
            _visualRoot.DOLocalMoveY(_config.hoverYOffset, 0.1f);
          }
          else
          {
            _hoverYOffset = 0f;
          }
          // Focus raises the order but keeps the layer. Pressed also forces the "Hand" layer.
          _sortingGroup.sortingOrder = 1000;
          break;

        case CardVisualState.Dragged:
          _visualRoot.DOKill();
          _hoverYOffset = 0f;
          _handFanAngle = 0f;
          // The root snaps to the card's origin so the card follows the pointer directly.
          // StartDrag moves the card by the offset this snap removes.
          _visualRoot.localPosition = Vector3.zero;
          _visualRoot.localEulerAngles = Vector3.zero;
          _sortingGroup.sortingLayerName = "OverEverything";
          _sortingGroup.sortingOrder = 0;
          break;

        case CardVisualState.Pressed:
          _visualRoot.DOScale(_config.pressedScale, 0.05f);
          _sortingGroup.sortingOrder = 2000;
          _sortingGroup.sortingLayerName = "Hand";
          break;
      }
    }

    // The shadow drops further while the card is lifted (pressed, dragged or
    // focused in hand) and leans away from the side of the screen it is on.
    public void UpdateShadow(CardVisualState state, Zone zone, Vector3 worldPos)
    {
      // Focus on a board card counts as resting.
      bool lifted = state != CardVisualState.Idle
        && !(state == CardVisualState.Focused && zone == Zone.Board);

      float xOffset = 0f;
      if (lifted)
      {
        if (_mainCamera == null)
          _mainCamera = Camera.main;
        if (_mainCamera != null)
        {
          Vector3 viewport = _mainCamera.WorldToViewportPoint(worldPos);
          // The viewport x runs from 0 to 1. For example, at x = 0.75 the offset is −0.5 ×
          // shadowMaxOffsetX, leaning the shadow left.
          xOffset = -((viewport.x - 0.5f) * 2f) * _config.shadowMaxOffsetX;
        }
      }

      float yOffset = lifted ? _config.shadowActiveY : _config.shadowIdleY;
      // The shadow's z is kept so its depth stays behind the card.
      Vector3 target = new Vector3(xOffset, yOffset, _shadowRoot.localPosition.z);

      _shadowRoot.DOKill();
      _shadowRoot.DOLocalMove(target, _config.shadowTransitionDuration);
    }

    public void TickIdle(bool onBoard, bool disappearing, CardVisualState state)
    {
      if (disappearing)
        return;
      // While dragged the card follows the pointer; the idle float must not
      // fight it.
      if (state == CardVisualState.Dragged)
        return;

      // Any running tween on the root takes priority, so the float resumes only after punches and
      // moves finish.
      if (DOTween.IsTweening(_visualRoot))
        return;

      // Board cards do not float; this only clears a leftover rotation.
      if (onBoard)
      {
        if (_visualRoot.localEulerAngles != Vector3.zero)
          _visualRoot.localEulerAngles = Vector3.zero;
        return;
      }

      float time = Time.time + _floatTimeOffset;
      // Position and height sample different axes of the noise, so their motions are not
      // correlated.
      float position = (Mathf.PerlinNoise(time * _config.floatPositionSpeed, 0f) * 2f - 1f) * _config.floatPositionAmount;
      float height = (Mathf.PerlinNoise(0f, time * _config.floatPositionSpeed) * 2f - 1f) * _config.floatPositionAmount;
      Vector3 target = new Vector3(position, _hoverYOffset + height, 0f);

      float rotation = (Mathf.PerlinNoise(time * _config.floatRotationSpeed, 50f) * 2f - 1f) * _config.floatRotationAmount;

      _visualRoot.localPosition = target;
      _visualRoot.localEulerAngles = new Vector3(0f, 0f, _handFanAngle + rotation);
    }
  }
}
