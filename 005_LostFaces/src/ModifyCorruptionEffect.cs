using System;
using System.Linq;
using UnityEngine;

// The inspector value is multiplied by a runtime count — `perCount` is an
// IIntProvider yielding that count. Null resolves to a one-time amount: the count is 1.
// `amount` may be negative.
[Serializable]
public sealed class ModifyCorruptionEffect : IAbilityEffect
{
    [SerializeField] private float amount;
    [SerializeReference] private IIntProvider perCount; // null = one-time

    public IGameCommand CreateCommandForTarget(LevelState state, CardInstance target, CardInstance owner)
        => new ModifyCorruptionCommand(ComputeAmount(state, owner), owner);

    public bool CanTrigger(LevelState state, CardInstance target = null, CardInstance source = null)
        => amount != 0f && Count(state, source) != 0;

    /// <summary>
    /// The provider gets no target; a count of 0 stops triggering even with an amount set.
    /// </summary>
    private int Count(LevelState state, CardInstance owner)
        => perCount?.GetValue(state, null, owner) ?? 1;

    /// <summary>
    /// Amount 2 with count 3 gives 6; -1 with count 2 and two amplifiers gives -4.
    /// </summary>
    private float ComputeAmount(LevelState state, CardInstance owner)
    {
        float total = amount * Count(state, owner);
        // Amplifiers affect only reductions, never increases.
        if (total >= 0f)
            return total;

        // each amplifier card on the board extends the negative reduction by another flat 1.
        int enigmaCopies = state.Board.Count(c => c != null && c.Definition.Aura is CorruptionReductionAmplifierAura);
        return total - enigmaCopies;
    }
}
