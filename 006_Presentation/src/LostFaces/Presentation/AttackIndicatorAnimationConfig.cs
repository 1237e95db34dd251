/*
 * Inspector-editable asset, created from the asset menu, holding the punch-scale and delayed-fade
 * settings for the attack indicator animation.
 */
using UnityEngine;

namespace LostFaces.Presentation
{
  [CreateAssetMenu(menuName = "Animation Configs/Attack Indicator")]
  public class AttackIndicatorAnimationConfig : ScriptableObject
  {
    [Header("Punch Animation")]
    public float punchScale = 0.5f;
    public float punchDuration = 0.5f;
    public int punchVibrato = 4;

    [Header("Fade Animation")]
    public float fadeDelay = 1f;
    public float fadeDuration = 1f;
  }
}
