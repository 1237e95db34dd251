/*
 * Tilts a card toward the direction it moves and, while its bound card has cost decay, jitters its
 * position with Perlin noise. LateUpdate measures velocity from the card's position with its own
 * previous shake removed. It then eases pitch, roll and tilt toward targets scaled by that
 * velocity and writes the position plus a new shake offset. Comparing the current position with
 * the one it last wrote tells its own shake apart from moves made by other code.
 */
using UnityEngine;

public sealed class CardMovementEffects : MonoBehaviour
{
    [SerializeField] private CardAnimationsConfig config;

    private CardInstance _card;
    private Vector3 previousPosition;
    private Vector3 currentVelocity;
    private Vector3 shakeOffset;
    /// <summary>
    /// Position written by the last LateUpdate; a mismatch means something else has moved the card
    /// since then.
    /// </summary>
    private Vector3 lastWrittenPosition;

    public void Bind(CardInstance card)
    {
        _card = card;
    }

    private void Start()
    {
        previousPosition = transform.position;
        lastWrittenPosition = transform.position;
    }

    private void OnDisable()
    {
        transform.localEulerAngles = Vector3.zero;

        // Only strip the shake if nothing has moved the card since
        // LateUpdate; otherwise the rollback would undo that move.
        if (transform.position == lastWrittenPosition)
        {
            transform.position -= shakeOffset;
        }

        // Cleared so that re-enabling starts with no offset to subtract.
        shakeOffset = Vector3.zero;
        lastWrittenPosition = transform.position;
    }

    private void LateUpdate()
    {
        Vector3 currentPos = transform.position;
        // If the card is untouched since the last frame, the old shake is subtracted to recover
        // the resting position; if it was moved, the new position is used as is.
        Vector3 cardPos = currentPos == lastWrittenPosition ? currentPos - shakeOffset : currentPos;
        currentVelocity = (cardPos - previousPosition) / Time.deltaTime;
        previousPosition = cardPos;

        if (currentVelocity.sqrMagnitude > config.velocityThreshold * config.velocityThreshold)
        {
            // Maps velocity to 0..1, with 0.5 meaning still. With maxEffectDist 10, vx = 5 gives
            // 1.0, so roll and tilt reach their maximum.
            float normX = Mathf.Clamp01(currentVelocity.x / config.maxEffectDist + 0.5f);
            float normY = Mathf.Clamp01(currentVelocity.y / config.maxEffectDist + 0.5f);

            ApplyRotation(
                Mathf.Lerp(config.maxPitch, -config.maxPitch, normY),
                Mathf.Lerp(-config.maxRoll, config.maxRoll, normX),
                Mathf.Lerp(-config.maxTilt, config.maxTilt, normX));
        }
        else
        {
            ApplyRotation(0, 0, 0);
        }

        shakeOffset = _card != null && _card.HasCostDecay ? ShakeOffset() : Vector3.zero;
        transform.position = cardPos + shakeOffset;
        lastWrittenPosition = transform.position;
    }

    private Vector3 ShakeOffset()
    {
        float t = Time.time * config.shakeFrequency;
        return new Vector3(Mathf.PerlinNoise(t, 0.5f) - 0.5f, Mathf.PerlinNoise(0.5f, t) - 0.5f, 0f)
               * (config.shakeAmplitude * 2f);
    }

    private void ApplyRotation(float targetPitch, float targetRoll, float targetTilt)
    {
        Vector3 current = transform.localEulerAngles;
        // Euler angles come back in 0..360. Mapping values above 180 to negative, for example 350
        // to -10, keeps the lerp toward 0 from sweeping the long way round.
        if (current.x > 180f)
        {
            current.x -= 360f;
        }

        if (current.y > 180f)
        {
            current.y -= 360f;
        }

        if (current.z > 180f)
        {
            current.z -= 360f;
        }

        // The lerp factor is speed times frame time, so larger limits reach the target sooner;
        // Lerp clamps a factor above 1, which snaps to the target.
        transform.localEulerAngles = new Vector3(
            Mathf.Lerp(current.x, targetPitch, config.smoothPitchSpeedLimit * Time.deltaTime),
            Mathf.Lerp(current.y, targetRoll, config.smoothRollSpeedLimit * Time.deltaTime),
            Mathf.Lerp(current.z, targetTilt, config.smoothTiltSpeedLimit * Time.deltaTime)
        );
    }
}
