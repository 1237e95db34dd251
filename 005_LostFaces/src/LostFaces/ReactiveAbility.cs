/*
 * An ability that answers a ReactiveTrigger caused by some actor card. MatchesActor filters that
 * actor by side, and ObserverZone defaults to the board.
 */
using UnityEngine;

namespace LostFaces
{
    [System.Serializable]
    public sealed class ReactiveAbility : AbilityDefinition
    {
        public ReactiveTrigger Trigger;

        public ReactiveActorFilter ActorFilter;

        public bool MatchesActor(CardInstance actor)
        {
            // A null actor fails both side filters but passes any other filter value.
            return ActorFilter switch
            {
                ReactiveActorFilter.EnemySide => actor != null && actor.IsEnemySide(),
                ReactiveActorFilter.AllySide => actor != null && !actor.IsEnemySide(),
                _ => true
            };
        }

        public Zone ObserverZone = Zone.Board;
    }
}
