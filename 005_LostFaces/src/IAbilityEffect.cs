/// <summary>
/// An effect contract with a trigger test and a command factory, where both card arguments are
/// optional and default to null.
/// </summary>
public interface IAbilityEffect {
    public IGameCommand CreateCommandForTarget(LevelState state, CardInstance target = null, CardInstance owner = null);
    public bool CanTrigger(LevelState state, CardInstance target = null, CardInstance owner = null);
}
