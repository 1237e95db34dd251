using DG.Tweening;
using UnityEngine;

public sealed class HexTileView : MonoBehaviour
{
    [Header("Interaction Colors")] [SerializeField]
    private Color validColor = new Color(0.4f, 1f, 0.5f, 0.45f);

    [SerializeField] private Color hoveredColor = new Color(1f, 1f, 1f, 0.7f);
    [SerializeField] private Color invalidColor = new Color(1f, 0.3f, 0.3f, 0.45f);
    [SerializeField] private Color aimColor = new Color(1f, 0.6f, 0.1f, 0.55f);
    [Header("Pulse")] [SerializeField] private float pulseDuration = 0.8f;
    [SerializeField] private SpriteRenderer highlightRenderer;
    [SerializeField] private SpriteRenderer frameRenderer;
    /// <summary>
    /// Alpha the frame was authored with. Appear fades back to this instead of to 1.
    /// </summary>
    private float _frameAlpha;

    private Vector3 _appearTarget;
    private bool _appearPending;
    private Tween _pulse;
    private bool _pulseOn;
    private HighlightState _highlightState;

    public Hex Coord { get; private set; }

    public void Bind(Hex coord)
    {
        Coord = coord;
    }

    private void Awake()
    {
        _frameAlpha = frameRenderer.color.a;
        SetHighlight(HighlightState.None);
    }

    /// <summary>
    /// Jump now to the low, invisible position the tile rises from.
    /// </summary>
    public void PrepareAppear(float riseDistance)
    {
        // The current position is taken as the rise target, so this must run after the tile has
        // been placed in its final spot.
        _appearTarget = transform.localPosition;
        _appearPending = true;
        transform.localPosition = _appearTarget + new Vector3(0f, -riseDistance, 0f);

        var color = frameRenderer.color;
        color.a = 0f;
        frameRenderer.color = color;
    }

    /// <summary>
    /// Rise from PrepareAppear's low position while fading in. `delay` lets
    /// the builder stagger tiles across the board instead of all at once.
    /// </summary>
    public void PlayAppear(float duration, float delay)
    {
        // Only tiles put down by PrepareAppear animate. Without it a tile would tween to a stale
        // or zero target.
        if (!_appearPending)
        {
            return;
        }

        transform.DOLocalMove(_appearTarget, duration)
            .SetDelay(delay)
            .SetEase(Ease.OutCubic)
            .OnComplete(() => _appearPending = false);
        frameRenderer.DOFade(_frameAlpha, duration).SetDelay(delay);
    }

    /// <summary>
    /// Show or hide the faint "play here" pulse. Any interaction highlight
    /// (hover, preview, aim) suspends it until the highlight is cleared.
    /// </summary>
    public void SetPulsing(bool on)
    {
        _pulseOn = on;
        RefreshPulse();
    }

    private void RefreshPulse()
    {
        // A pulse runs only while no interaction highlight is shown, and never without a highlight
        // renderer. The early return keeps an existing looping tween from being restarted or killed
        // twice.
        var shouldPulse = _pulseOn && _highlightState == HighlightState.None && highlightRenderer != null;
        if (shouldPulse == (_pulse != null))
        {
            return;
        }

        if (shouldPulse)
        {
            var color = validColor;
            color.a = 0f;
            highlightRenderer.color = color;
            highlightRenderer.enabled = true;
            // Loops forever and yoyos between alpha 0 and the valid alpha. It stops only through
            // RefreshPulse.
            _pulse = highlightRenderer.DOFade(validColor.a, pulseDuration)
                .SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
        }
        else
        {
            _pulse.Kill();
            _pulse = null;
            // Under an active highlight the renderer must stay enabled, since SetHighlight is
            // about to colour it.
            if (_highlightState == HighlightState.None)
            {
                highlightRenderer.enabled = false;
            }
        }
    }

    /// <summary>
    /// Cut a pending appear animation short and show the tile as already
    /// fully visible.
    /// </summary>
    public void FinishAppear()
    {
        if (!_appearPending)
        {
            return;
        }

        _appearPending = false;
        // Kills both the move and the fade, so their delayed starts cannot fire after the tile is
        // snapped visible.
        transform.DOKill();
        frameRenderer.DOKill();
        transform.localPosition = _appearTarget;

        var color = frameRenderer.color;
        color.a = _frameAlpha;
        frameRenderer.color = color;
    }

    public void SetHighlight(HighlightState state)
    {
        // Without a highlight renderer the state is never stored, so the pulse also never runs.
        if (highlightRenderer == null)
        {
            return;
        }

        _highlightState = state;
        RefreshPulse();
        if (state == HighlightState.None)
        {
            // Clearing a highlight brings back the pulse if it was wanted, which RefreshPulse just
            // restarted.
            highlightRenderer.enabled = _pulse != null;
            return;
        }

        highlightRenderer.enabled = true;
        highlightRenderer.color = state switch
        {
            HighlightState.Valid => validColor,
            HighlightState.Hovered => hoveredColor,
            HighlightState.Invalid => invalidColor,
            HighlightState.Aim => aimColor,
            _ => highlightRenderer.color
        };
    }

    public enum HighlightState
    {
        None,
        Valid,
        Hovered,
        Invalid,
        Aim,
    }
}
