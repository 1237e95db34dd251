/*
 * Extension that wraps a pool together with optional get and release callbacks, which default to
 * null.
 */
using System;
using Norvatia.DI.Implementation.Pooling;
using Norvatia.DI.Pooling;

namespace Norvatia.DI.Extensions {
    public static class PoolExtensions {
        public static IPool<T> WithCallbacks<T>(this IPool<T> pool, Action<T> onGet = null, Action<T> onRelease = null) where T : class {
            return new PoolGetAndReleaseWrapper<T>(pool, onGet, onRelease);
        }
    }
}
