/*
 * Pool over Unity's ObjectPool that builds new instances with an injected IFactory and calls
 * IPoolable hooks on get and release.
 */
using System;

using Norvatia.DI.Factories;

using UnityEngine;
using UnityEngine.Pool;

namespace Norvatia.DI.Pooling
{
    class InjectingPool<T> : IPool<T>, IDisposable where T : class
    {
        /// <summary>
        /// Assigned by field injection; it must be set before the first Get that finds the pool
        /// empty, since CreateFunc calls it.
        /// </summary>
        [Inject] IFactory<T> _factory;
        readonly ObjectPool<T> _pool;

        public InjectingPool()
        {
            _pool = new ObjectPool<T>(
                CreateFunc,
                actionOnDestroy: ActionOnDestroy);
        }

        public void Dispose()
        {
            _pool.Dispose();
        }

        public T Get()
        {
            T instance = _pool.Get();

            if (instance is IPoolable poolable)
            {
                poolable.OnGet();
            }

            return instance;
        }

        public void Release(T instance)
        {
            if (instance is IPoolable poolable)
            {
                poolable.OnRelease();
            }

            _pool.Release(instance);
        }

        /// <summary>
        /// Runs for instances the ObjectPool drops, for example on Dispose: disposable ones are
        /// disposed, and Unity objects are also destroyed.
        /// </summary>
        void ActionOnDestroy(T instance)
        {
            if (instance is IDisposable disposable)
            {
                disposable.Dispose();
            }

            if (instance is UnityEngine.Object obj)
            {
                UnityEngine.Object.Destroy(obj);
            }
        }

        private T CreateFunc() => _factory.CreateSync();
    }
}
