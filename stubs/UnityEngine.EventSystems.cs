// Stands in for UnityEngine.EventSystems (UIBehaviour, the IPointer*Handler interfaces, PointerEventData);
// there is no raycasting EventSystem: a host sends pointer events to an object through StandIn.Pointer.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
    }

    public class PointerEventData { }

    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
}

namespace StandIn
{
    // Host: pointer events on an object, as the EventSystem sends them after a raycast hit it: the event goes
    // to the first object, from `target` up its parents, with an active and enabled handler, and to all of its handlers.
    public static class Pointer
    {
        public static void Enter(GameObject target) => Send<IPointerEnterHandler>(target, (h, e) => h.OnPointerEnter(e));
        public static void Exit(GameObject target) => Send<IPointerExitHandler>(target, (h, e) => h.OnPointerExit(e));
        public static void Down(GameObject target) => Send<IPointerDownHandler>(target, (h, e) => h.OnPointerDown(e));
        public static void Up(GameObject target) => Send<IPointerUpHandler>(target, (h, e) => h.OnPointerUp(e));

        // A tap: down, up, then click.
        public static void Click(GameObject target)
        {
            Down(target);
            Up(target);
            Send<IPointerClickHandler>(target, (h, e) => h.OnPointerClick(e));
        }

        static void Send<T>(GameObject target, Action<T, PointerEventData> call) where T : class
        {
            var data = new PointerEventData();
            for (var t = target != null ? target.transform : null; t != null; t = t.parent)
            {
                bool handled = false;
                foreach (var c in t.gameObject.GetComponents<Component>())
                {
                    if (c is T h && (c is not Behaviour b || b.isActiveAndEnabled))
                    {
                        call(h, data);
                        handled = true;
                    }
                }
                if (handled) return;
            }
        }
    }
}
