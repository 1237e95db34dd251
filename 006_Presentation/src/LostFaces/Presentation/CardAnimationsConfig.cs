/*
 * Asset of tunable animation settings for cards. Values read by the card animator drive punches,
 * hover and press scales, shadow movement and the idle float. Values read by the drag controller
 * set how fast a dragged card follows the pointer and the drop distance it exposes.
 */
using DG.Tweening;
using UnityEngine;

namespace LostFaces.Presentation
{
  [CreateAssetMenu(menuName = "Animation Configs/Card")]
  public class CardAnimationsConfig : ScriptableObject
  {
    [Header("Trigger Ability")]
    public float abilityPunchScale = 0.5f;
    public float abilityPunchScaleElasticity = 1f;
    public int abilityPunchScaleVibrato = 10;
    public float abilityPunchRotation = 0.5f;
    public float abilityPunchRotationElasticity = 1f;
    public int abilityPunchRotationVibrato = 10;
    public float abilityPunchDuration = 0.25f;
    public float abilityFxDuration = 0.5f;

    /// <summary>
    /// Used as a punch with zero vibrato and zero elasticity, so the card swells by this amount
    /// once and settles back over the duration.
    /// </summary>
    [Header("Buff animation")]
    public float buffAnimationDuration = 1f;
    public float buffScaleAmount = 0.5f;

    /// <summary>
    /// Both punches use Vector3.one times the amount, so the rotation punch turns the card on all
    /// three axes.
    /// </summary>
    [Header("Plop animation")]
    public float plopPunchScale = 0.5f;
    public float plopPunchScaleElasticity = 1f;
    public int plopPunchScaleVibrato = 10;
    public float plopPunchRotation = 0.5f;
    public float plopPunchRotationElasticity = 1f;
    public int plopPunchRotationVibrato = 10;
    public float plopPunchDuration = 0.25f;

    /// <summary>
    /// hoverYOffset lifts a card focused in hand, and the idle float keeps that lift. The hand
    /// scale tweens down from 1.05 times its value. Board focus only scales.
    /// </summary>
    [Header("Visuals")]
    public float hoverYOffset = 0.3f;
    public float hoveredBoardScale = 1.02f;
    public float hoveredHandScale = 1.05f;
    public float pressedScale = 1.2f;

    /// <summary>
    /// A lifted card's shadow shifts by up to shadowMaxOffsetX, opposite its side of the screen. At
    /// the right viewport edge the offset is -((1 - 0.5) * 2) * 0.3 = -0.3, and at the centre it is
    /// 0.
    /// </summary>
    [Header("Shadow")]
    public float shadowMaxOffsetX = 0.3f;
    public float shadowActiveY = -0.3f;
    public float shadowIdleY = -0.1f;
    public float shadowTransitionDuration = 0.08f;

    /// <summary>
    /// Perlin noise is mapped to -1..1 and multiplied by the amount. Speed scales time, so 0.02
    /// lets a card drift at most 0.02 units from its rest spot.
    /// </summary>
    [Header("Idle Movements")]
    public float floatPositionAmount = 0.02f;
    public float floatPositionSpeed = 1.5f;
    public float floatRotationAmount = 1f;
    public float floatRotationSpeed = 1.2f;

    [Header("Pop Text")]
    public float popStartScale = 1.5f;
    public Vector2 popJumpPos = new Vector2(1f, -0.5f);
    public float popJumpPower = 1f;
    public float popDuration = 0.2f;

    [Header("Take Damage")]
    public float healthTextScaleFrom = 1.5f;
    public float healthTextScaleDuration = 0.2f;

    [Header("Smooth Movements")]
    public float maxEffectDist = 3f;
    public float maxRoll = 10f;
    public float maxTilt = 10f;
    public float maxPitch = 8f;
    public float smoothPitchSpeedLimit = 10f;
    public float smoothRollSpeedLimit = 10f;
    public float smoothTiltSpeedLimit = 10f;
    public float velocityThreshold = 0.01f;

    [Header("Danger Shake")]
    public float shakeAmplitude = 0.02f;
    public float shakeFrequency = 20f;

    [Header("Summoning")]
    public float summoningDuration = 1f;
    public Ease summoningEasing = Ease.OutQuad;

    [Header("Dying")]
    public float dyingDuration = 1f;

    [Header("Spell Disappear")]
    public float spellDisappearFadeDuration = 0.25f;
    public float spellDisappearSparkLinger = 0.6f;

    /// <summary>
    /// Each frame a dragged card closes min(1, dragFollowSpeed * deltaTime) of its gap to the
    /// pointer. With speed 40 that is about two thirds at 60 fps, and the whole gap at 40 fps or
    /// slower.
    /// </summary>
    [Header("Drag")]
    public float dragFollowSpeed = 40f;
    public float dragDropDistance = 0.5f;
  }
}
