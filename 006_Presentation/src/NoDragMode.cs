/*
 * Drag mode whose callbacks all do nothing, so dragging has no effect while it is in use.
 */
using UnityEngine;

public class NoDragMode : ICardDragMode
{
    public void BeginDrag(CardDragController controller)
    {
    }

    public void UpdateDropPreview(CardDragController controller, Vector3 pointerWorldPosition)
    {
    }

    public void ResolveDrop(CardDragController controller)
    {
    }

    public void CancelDrag(CardDragController controller)
    {
    }
}
