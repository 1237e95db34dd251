// Stands in for UnityEngine.Events.UnityEvent. Its listeners are wired in scene files only, which are not
// loaded here, so Invoke has nobody to call.
namespace UnityEngine.Events
{
    public class UnityEvent
    {
        public void Invoke() { }
    }
}
