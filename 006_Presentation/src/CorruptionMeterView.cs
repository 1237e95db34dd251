using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Corruption bar. Render sets the target the fill eases towards; a timed fill from the tutorial
/// takes over until it ends. Impacts flash the bar, purification tints it.
/// </summary>
public class CorruptionMeterView : MonoBehaviour
{
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private Image fillImage;
    [SerializeField] private Image flashImage;
    [SerializeField] private TextMeshProUGUI valueText;
    [SerializeField] private Color purifyColor = new Color(0.55f, 0.9f, 1f);
    [SerializeField] private float fillSpeed = 1.5f;
    [SerializeField] private float flashDuration = 0.3f;
    [SerializeField] private float revealDuration = 0.5f;

    private float _shown;
    private bool _animating;

    public void SetRevealed(bool revealed)
    {
        canvasGroup.DOKill();
        if (revealed) canvasGroup.DOFade(1f, revealDuration);
        else canvasGroup.alpha = 0f;
    }

    /// <summary>
    /// With smooth, the fill moves towards corruption01 at fillSpeed per second; otherwise it snaps.
    /// </summary>
    public void Render(bool smooth, float corruption01, float maxCorruption)
    {
        if (_animating) return;
        _shown = smooth ? Mathf.MoveTowards(_shown, corruption01, Time.deltaTime * fillSpeed) : corruption01;
        fillImage.fillAmount = _shown;
        valueText.text = $"{Mathf.RoundToInt(_shown * maxCorruption)}/{Mathf.RoundToInt(maxCorruption)}";
    }

    public void Flash()
    {
        flashImage.DOKill();
        flashImage.DOFade(0f, flashDuration).From(1f);
    }

    public void Purify(float corruption01)
    {
        // Completing a running purify first keeps the base colour as the yoyo's end.
        fillImage.DOKill(true);
        fillImage.DOColor(purifyColor, flashDuration * 0.5f).SetLoops(2, LoopType.Yoyo);
    }

    public Vector2 RandomImpactScreenPosition()
    {
        // The bar sits on a screen-space overlay canvas, so world positions are screen pixels.
        var rect = fillImage.rectTransform;
        var r = rect.rect;
        Vector2 p = rect.position;
        return p + new Vector2(Random.Range(r.xMin, r.xMax), Random.Range(r.yMin, r.yMax));
    }

    public async UniTask AnimateCorruptionToAsync(float target01, float durationSeconds, CancellationToken ct)
    {
        _animating = true;
        float from = _shown;
        try
        {
            for (float t = 0f; t < durationSeconds; t += Time.deltaTime)
            {
                _shown = Mathf.Lerp(from, target01, t / durationSeconds);
                fillImage.fillAmount = _shown;
                await UniTask.NextFrame(ct);
            }
            _shown = target01;
            fillImage.fillAmount = _shown;
        }
        finally
        {
            _animating = false;
        }
    }
}
