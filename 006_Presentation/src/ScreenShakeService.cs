using DG.Tweening;
using UnityEngine;

public class ScreenShakeService : MonoBehaviour
{
    private Tween _shake;

    /// <summary>
    /// Shakes whatever camera is tagged main at call time, fading out over 0.3 seconds; a shake
    /// still running is completed first, so each shake starts from the camera's rest position.
    /// </summary>
    public void MediumShake()
    {
        var camera = Camera.main;
        _shake?.Complete();
        _shake = camera.transform.DOShakePosition(duration: 0.3f, strength: 0.2f, vibrato: 20, randomness: 90
            , snapping: false, fadeOut: true);
    }
}
