/*
 * Interaction states that a card's visuals can show.
 */
namespace LostFaces.Presentation
{
    public enum CardVisualState
    {
        Idle,
        Focused,
        Dragged,
        Pressed
    }
}
