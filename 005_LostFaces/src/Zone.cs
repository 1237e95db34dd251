/// <summary>
/// Card zones are none, graveyard, hand, board or collection, and None is zero.
/// </summary>
public enum Zone {
    None, Graveyard, Hand, Board, Collection
}
