/*
 * Fades a whole hierarchy as one unit. DOFade tweens one stored alpha and feeds each step to
 * SetAlpha, which writes it into the colours of every child sprite and text and into sprite mask
 * cutoffs. Only the latest tween is kept, and a new fade or destruction kills it.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class CompositeFader : MonoBehaviour
{
    float _currentAlpha = 1f;
    Tween _activeTween;

    public Tween DOFade(float endValue, float duration)
    {
        _activeTween?.Kill();

        var tween = DOTween.To(() => _currentAlpha, SetAlpha, endValue, duration);
        _activeTween = tween;
        return tween;
    }

    public void SetAlpha(float fade)
    {
        _currentAlpha = fade;
        foreach (SpriteRenderer item in GetComponentsInChildren<SpriteRenderer>(true))
        {
            var color = item.color;
            color.a = fade;
            item.color = color;
        }

        foreach (var item in GetComponentsInChildren<SpriteMask>(true))
        {
            // The mask cutoff runs opposite to alpha: fade 1 gives cutoff 0, and fade 0.25 gives
            // cutoff 0.75.
            item.alphaCutoff = 1f - fade;
        }

        foreach (TMP_Text item in GetComponentsInChildren<TMP_Text>(true))
        {
            var color = item.color;
            color.a = fade;
            item.color = color;
        }
    }

    void OnDestroy()
    {
        _activeTween?.Kill();
    }
}
