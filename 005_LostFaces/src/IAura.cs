/// <summary>
/// Marker for a card's passive aura; the rules test the concrete aura type where it applies.
/// </summary>
public interface IAura
{
}
