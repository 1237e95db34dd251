/*
 * An ability fired by one of the owning card's own SelfTrigger events, whose Duration is kept
 * non-negative in the inspector.
 */
using UnityEngine;

namespace LostFaces
{
    [System.Serializable]
    public sealed class SelfAbility : AbilityDefinition
    {
        public SelfTrigger Trigger;

        [Min(0f)]
        public float Duration;
    }
}
