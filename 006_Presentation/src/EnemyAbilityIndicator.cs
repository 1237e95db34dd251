/*
 * Drives one indicator's visuals through DOTween. BeginShow resets icon, fill and scale, then
 * fades the canvas group in. Show adds a sequence that fills the charge bar and grows the icon
 * together, waits one more second, and destroys the object. ShowSustained leaves no sequence, so
 * nothing ends it until Hide kills any sequence and fades the group out. Update polls the paused
 * flag every frame and pauses or resumes the sequence to match, so SetPaused takes effect on the
 * next frame.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One enemy ability indicator instance: either a timed one that fills up and dies
/// (Show), or a sustained one that fades in, stays, and is removed when dispatch hides it
/// (ShowSustained/Hide). Pauses its tweens while combat is not flowing. Instantiated and
/// destroyed by <see cref="EnemyEffectIndicatorSpawner"/>.
/// </summary>
public class EnemyAbilityIndicator : MonoBehaviour
{
    [SerializeField] private float fadeDuration = 0.25f;
    [SerializeField] private float chargeIconMaxScale = 1.25f;

    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private Image iconImage;
    [SerializeField] private Image chargeFill;

    private bool _paused;
    private Sequence _chargeSequence;

    public void SetPaused(bool paused)
    {
        _paused = paused;
    }

    private void Awake()
    {
        // Start hidden and inactive so the first fade-in begins from zero alpha.
        canvasGroup.alpha = 0f;
        canvasGroup.gameObject.SetActive(false);
    }

    public void Show(Sprite icon, float duration, Color? fillColor = null)
    {
        BeginShow(icon, fillColor);

        // Killing the earlier sequence keeps a repeated Show from running two tweens on the same
        // fill and scale.
        _chargeSequence?.Kill();
        _chargeSequence = DOTween.Sequence()
            .Join(chargeFill.DOFillAmount(1f, duration))
            .Join(iconImage.transform.DOScale(chargeIconMaxScale, duration))
            .AppendInterval(1f)
            .OnComplete(() => Destroy(gameObject));
    }

    public void ShowSustained(Sprite icon, Color? fillColor = null)
    {
        BeginShow(icon, fillColor);

        _chargeSequence?.Kill();
        _chargeSequence = null;
        chargeFill.fillAmount = 0f;
    }

    public void Hide()
    {
        _chargeSequence?.Kill();
        canvasGroup.DOKill();
        canvasGroup.DOFade(0f, fadeDuration)
            .OnComplete(() =>
            {
                canvasGroup.gameObject.SetActive(false);
                chargeFill.fillAmount = 0f;
                iconImage.transform.localScale = Vector3.one;
            });
    }

    private void BeginShow(Sprite icon, Color? fillColor = null)
    {
        iconImage.sprite = icon;
        iconImage.enabled = icon != null;
        chargeFill.fillAmount = 0f;
        iconImage.transform.localScale = Vector3.one;
        if (fillColor.HasValue)
        {
            chargeFill.color = fillColor.Value;
        }

        canvasGroup.gameObject.SetActive(true);

        // Without this kill, a fade-out from Hide could still finish afterwards and deactivate the
        // group that was just shown.
        canvasGroup.DOKill();
        canvasGroup.DOFade(1f, fadeDuration);
    }

    private void Update()
    {
        if (_chargeSequence == null)
        {
            return;
        }

        if (_paused && _chargeSequence.IsPlaying())
        {
            _chargeSequence.Pause();
        }
        else if (!_paused && !_chargeSequence.IsPlaying())
        {
            _chargeSequence.Play();
        }
    }

    private void OnDestroy()
    {
        // Stops the sequence from tweening components of a destroyed object.
        _chargeSequence?.Kill();
    }
}
