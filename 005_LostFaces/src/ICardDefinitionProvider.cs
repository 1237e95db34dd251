/// <summary>
/// Yields a card definition from the level state, a target card and an owner card.
/// </summary>
public interface ICardDefinitionProvider {
    CardDefinition GetValue(LevelState state, CardInstance target, CardInstance owner);
}
