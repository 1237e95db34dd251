/*
 * Asset holding mana text punch-scale size, its duration and highlight duration; every value
 * defaults to zero.
 */
using UnityEngine;

namespace LostFaces.Presentation
{
  [CreateAssetMenu(menuName = "Animation Configs/Mana")]
  public class ManaAnimationConfig : ScriptableObject
  {
    public float textPunchScale;
    public float textPunchScaleDuration;
    public float highlightDuration;
  }
}
