/*
 * Base for effects that pair an ITargetPool, which lists candidates, with an ITargetPicker, which
 * chooses among them. Subclasses turn each chosen target into a command and report through
 * CanTrigger whether it may fire.
 */
using LostFaces.Utilities;
using UnityEngine;

namespace LostFaces
{
    [System.Serializable]
    public abstract class TargetedAbilityEffect : IAbilityEffect
    {
        [SerializeReference]
        public ITargetPool TargetPool;

        [SerializeReference]
        public ITargetPicker TargetPicker;

        public abstract IGameCommand CreateCommandForTarget(LevelState state, CardInstance target = null,
            CardInstance owner = null);

        public abstract bool CanTrigger(LevelState state, CardInstance target = null, CardInstance owner = null);
    }
}
