/// <summary>
/// Computes an integer from the level state, a target card and an owner card.
/// </summary>
public interface IIntProvider {
    int GetValue(LevelState state, CardInstance target, CardInstance owner);
}
