/*
 * Builds a full-screen black overlay canvas at runtime and fades it to hide scene changes. Awake
 * must run first, because it creates the canvas, the stretched image and the CanvasGroup that the
 * fade methods drive. Fading to black blocks input from the start. Fading from black lets input
 * through at once and hides the image when the alpha reaches zero.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class ScreenFader : MonoBehaviour
{
    /// <summary>
    /// Sits high in the sorting range so the fade draws above canvases with lower orders.
    /// </summary>
    private const int OverlaySortingOrder = 32000;
    private const float DefaultDuration = 0.35f;

    private CanvasGroup _group;
    private Image _image;

    private void Awake()
    {
        var canvas = gameObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = OverlaySortingOrder;

        var scaler = gameObject.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        // Portrait reference resolution; a match of 0.5 weights width and height equally when
        // scaling.
        scaler.referenceResolution = new Vector2(1080f, 1920f);
        scaler.matchWidthOrHeight = 0.5f;
        // The raycaster lets the fade image below take raycasts, so the overlay can block input.
        gameObject.AddComponent<GraphicRaycaster>();

        var fadeObject = new GameObject(
            "FadeImage",
            typeof(RectTransform),
            typeof(CanvasRenderer),
            typeof(Image),
            typeof(CanvasGroup));
        fadeObject.transform.SetParent(transform, false);
        var rect = fadeObject.GetComponent<RectTransform>();
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;

        _image = fadeObject.GetComponent<Image>();
        _image.color = Color.black;
        // The image takes raycasts, and the CanvasGroup's blocksRaycasts decides whether it
        // blocks input.
        _image.raycastTarget = true;
        _image.enabled = false;

        _group = fadeObject.GetComponent<CanvasGroup>();
        _group.alpha = 0f;
        _group.blocksRaycasts = false;
        _group.interactable = false;
    }

    public UniTask FadeToBlackAsync(float duration = DefaultDuration, CancellationToken ct = default)
    {
        return FadeAsync(1f, duration, blockInput: true, ct);
    }

    public UniTask FadeFromBlackAsync(float duration = DefaultDuration, CancellationToken ct = default)
    {
        return FadeAsync(0f, duration, blockInput: false, ct);
    }

    public void SetBlackInstant()
    {
        _image.enabled = true;
        _group.alpha = 1f;
        _group.blocksRaycasts = true;
    }

    private async UniTask FadeAsync(float targetAlpha, float duration, bool blockInput, CancellationToken ct)
    {
        _image.enabled = true;
        // With blockInput false and a target of 0, as in FadeFromBlackAsync, input is unblocked
        // from the first frame of the fade.
        _group.blocksRaycasts = blockInput || targetAlpha > 0f;

        var startAlpha = _group.alpha;
        // A zero or negative duration sets the target at once, without waiting a frame.
        if (duration <= 0f)
        {
            _group.alpha = targetAlpha;
        }
        else
        {
            var elapsed = 0f;
            // Unscaled time keeps the fade running while Time.timeScale is 0. Example: with
            // duration 0.35, start 0 and target 1, the alpha is 0.5 after 0.175 seconds.
            while (elapsed < duration)
            {
                // Cancellation throws out of the loop, which leaves the alpha where it stopped and
                // skips the hiding step below.
                ct.ThrowIfCancellationRequested();
                await UniTask.Yield(PlayerLoopTiming.Update, ct);
                elapsed += Time.unscaledDeltaTime;
                _group.alpha = Mathf.Lerp(startAlpha, targetAlpha, Mathf.Clamp01(elapsed / duration));
            }
            _group.alpha = targetAlpha;
        }

        if (Mathf.Approximately(targetAlpha, 0f))
        {
            _group.blocksRaycasts = false;
            _image.enabled = false;
        }
    }
}
