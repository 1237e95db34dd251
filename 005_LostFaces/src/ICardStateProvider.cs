/// <summary>
/// Yields a card state from the level state and an owning card.
/// </summary>
public interface ICardStateProvider {
    CardState GetValue(LevelState state, CardInstance owner);
}
