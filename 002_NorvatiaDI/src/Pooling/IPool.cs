/*
 * Pool contract: Get returns an instance, and Release gives it back to the pool.
 */
namespace Norvatia.DI.Pooling {
    public interface IPool<T> {
        T Get();
        void Release(T instance);
    }
}
