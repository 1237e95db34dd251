/*
 * Contract for pooled objects, which are notified when the pool hands them out and when it takes
 * them back.
 */
namespace Norvatia.DI.Pooling {
    public interface IPoolable {
        void OnGet();
        void OnRelease();
    }
}
