/*
 * Tweens the button's root, label and overlay graphics between their original look and a hover or
 * press look. Hover and press each keep their own sequence, so both can run at once, while a new
 * call of one kind kills the previous sequence of that kind.
 */
using DG.Tweening;
using UnityEngine;

public partial class CustomButton
{
    /// <summary>
    /// Captured on the first animation and reused as the base, so offsets from repeated calls never
    /// stack.
    /// </summary>
    Vector3? _rootPosition;

    /// <summary>
    /// Tweens the parts chosen by flags to the press or hover look, or back to their original look on
    /// release; a new call replaces the running sequence of the same kind.
    /// </summary>
    void ApplyAnimation(ButtonAnimationFlags flags, bool release, bool isHover)
    {
        // An independent update keeps these tweens running while Time.timeScale is zero.
        var sequence = DOTween.Sequence().SetUpdate(true);
        if (isHover)
        {
            _hoverSequence?.Kill();
            _hoverSequence = sequence;
        }
        else
        {
            _pressSequence?.Kill();
            _pressSequence = sequence;
        }

        float duration = isHover ? (release ? hoverDurationOut : hoverDurationIn) : (release ? pressDurationOut : pressDurationIn);
        Ease ease = isHover ? (release ? hoverEaseOut : hoverEaseIn) : (release ? pressEaseOut : pressEaseIn);

        if (root != null)
        {
            _rootPosition ??= root.localPosition;
            if (flags.HasFlag(ButtonAnimationFlags.Offset))
            {
                // Release returns the root to zero offset and scale 1, not to any stored scale.
                Vector2 offset = release ? Vector2.zero : isHover ? hoverMoveOffset : pressMoveOffset;
                sequence.Join(root.DOLocalMove(_rootPosition.Value + new Vector3(offset.x, offset.y), duration).SetEase(ease));
            }

            if (flags.HasFlag(ButtonAnimationFlags.Scale))
                sequence.Join(root.DOScale(release ? 1f : isHover ? hoverScaleAmount : pressScaleAmount, duration).SetEase(ease));
        }

        if (flags.HasFlag(ButtonAnimationFlags.TextColor) && text != null)
            sequence.Join(text.DOColor(release ? _originalTextColor : isHover ? hoverTextColor : pressTextColor, duration).SetEase(ease));

        float opacity = isHover ? hoverOverlayOpacity : pressOverlayOpacity;
        Color color = isHover ? hoverOverlayColor : pressOverlayColor;
        // With Overlay set, the colour target takes the opacity as its alpha, so Overlay and
        // OverlayColor together fade and tint to the same alpha. Without Overlay, the configured
        // colour's own alpha is used.
        if (flags.HasFlag(ButtonAnimationFlags.Overlay)) color.a = opacity;
        // _originalOverlayColors is read at the same index, so it must be at least as long as
        // overlays. Null entries are skipped.
        for (int i = 0; overlays != null && i < overlays.Count; i++)
        {
            if (overlays[i] == null) continue;
            if (flags.HasFlag(ButtonAnimationFlags.Overlay))
                sequence.Join(overlays[i].DOFade(release ? _originalOverlayColors[i].a : opacity, duration).SetEase(ease));
            if (flags.HasFlag(ButtonAnimationFlags.OverlayColor))
                sequence.Join(overlays[i].DOColor(release ? _originalOverlayColors[i] : color, duration).SetEase(ease));
        }

        if (overlaySprite != null)
        {
            if (flags.HasFlag(ButtonAnimationFlags.Overlay))
                sequence.Join(overlaySprite.DOFade(release ? _originalOverlaySpriteColor.a : opacity, duration).SetEase(ease));
            if (flags.HasFlag(ButtonAnimationFlags.OverlayColor))
                sequence.Join(overlaySprite.DOColor(release ? _originalOverlaySpriteColor : color, duration).SetEase(ease));
        }
    }
}
