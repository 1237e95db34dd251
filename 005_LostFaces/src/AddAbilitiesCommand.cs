/*
 * Grants extra abilities to one card mid-run by appending them to its AddedAbilities list, which
 * AllAbilities then concatenates after the definition's own.
 */
using System.Collections.Generic;

public class AddAbilitiesCommand : IGameCommand
{
    public CardInstance Target { get; }
    public IReadOnlyList<AbilityDefinition> Abilities { get; }

    public AddAbilitiesCommand(CardInstance target, IReadOnlyList<AbilityDefinition> abilities)
    {
        Target = target;
        Abilities = abilities;
    }

    public void Execute(CommandContext ctx)
    {
        // A null target or list makes this a no-op; null entries are skipped, and an ability
        // already present is appended again.
        if (Target == null || Abilities == null) return;

        foreach (AbilityDefinition ability in Abilities)
        {
            if (ability != null)
            {
                Target.AddedAbilities.Add(ability);
            }
        }
    }

    public override string ToString() => $"{GetType().Name} {Abilities?.Count ?? 0} -> {Target?.Definition.DisplayName}";
}
