using DG.Tweening;
using UnityEngine;

public class ScreenShakeService : MonoBehaviour
{
    /// <summary>
    /// Shakes whatever camera is tagged main at call time, fading out over 0.3 seconds; the shake
    /// is relative to the camera's current position.
    /// </summary>
    public void MediumShake()
    {
        var camera = Camera.main;
        camera.transform.DOShakePosition(duration: 0.3f, strength: 0.2f, vibrato: 20, randomness: 90
            , snapping: false, fadeOut: true);
    }
}
