/// <summary>
/// A boolean check over the level state plus a source card and a target card.
/// </summary>
public interface IAbilityCondition {
    public bool CheckCondition(LevelState state, CardInstance source, CardInstance target);
}
