/*
 * Wraps a pool with optional callbacks. onGet runs after an instance leaves the inner pool and
 * onRelease runs before it goes back, so both see the instance while the caller still holds it. A
 * null callback is skipped.
 */
using System;
using Norvatia.DI.Pooling;

namespace Norvatia.DI.Implementation.Pooling
{
    internal class PoolGetAndReleaseWrapper<T> : IPool<T> where T : class
    {
        private readonly IPool<T> _pool;
        private readonly Action<T> _onGet;
        private readonly Action<T> _onRelease;

        public PoolGetAndReleaseWrapper(IPool<T> pool, Action<T> onGet = null, Action<T> onRelease = null)
        {
            _pool = pool;
            _onGet = onGet;
            _onRelease = onRelease;
        }

        public T Get()
        {
            T instance = _pool.Get();
            _onGet?.Invoke(instance);
            return instance;
        }

        public void Release(T instance)
        {
            _onRelease?.Invoke(instance);
            _pool.Release(instance);
        }
    }
}
