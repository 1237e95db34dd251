/*
 * In-level overlay that exposes the settings button's clicks and two screen effects: a
 * shader-driven shadow sweep and a dark image that fades from opaque to clear.
 */
using DG.Tweening;
using R3;
using UnityEngine;
using UnityEngine.UI;

public class OverlayView : MonoBehaviour
{
    [SerializeField] private CustomButton settingsButton;
    [SerializeField] private Image darkOverlay;
    [SerializeField] private Image shadowSweepOverlay;

    private static readonly int ProgressID = Shader.PropertyToID("_Progress");

    public Observable<Unit> OnSettingsClicked => settingsButton.OnClickObservable;

    public void ShadowSweepAnimation(float duration)
    {
        var material = shadowSweepOverlay.material;
        material.SetFloat(ProgressID, 0f);

        // Drives the shader's _Progress from 0 to 1 over the duration with sine in-out easing.
        DOVirtual.Float(0f, 1f, duration, (float value) => { material.SetFloat(ProgressID, value); })
         .SetEase(Ease.InOutSine);
    }

    public void DarkFadeAnimation(float duration)
    {
        // Stopping any running fade lets a new call restart from full opacity.
        darkOverlay.DOKill();
        darkOverlay.gameObject.SetActive(true);
        darkOverlay.DOFade(0f, duration)
                   .From(1f)
                   .OnComplete(() => { darkOverlay.gameObject.SetActive(false); });
    }
}
