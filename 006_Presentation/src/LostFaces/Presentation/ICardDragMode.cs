/*
 * Pluggable drag behaviour that CardDragController calls to start, preview at a world point, and
 * resolve or cancel a drop.
 */
using UnityEngine;

namespace LostFaces.Presentation
{
    public interface ICardDragMode
    {
        void BeginDrag(CardDragController controller);
        void UpdateDropPreview(CardDragController controller, Vector3 pointerWorldPosition);
        void ResolveDrop(CardDragController controller);
        void CancelDrag(CardDragController controller);
    }

}
