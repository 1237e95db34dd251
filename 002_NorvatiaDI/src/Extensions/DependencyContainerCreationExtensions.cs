/*
 * Creation helpers that build an instance of a type from a default instance provider and then
 * inject it from the same container. The sync path injects synchronously and the async path awaits
 * async injection. The Try variants turn any exception into a failure result.
 */
using System;
using Cysharp.Threading.Tasks;
using Norvatia.DI.Exceptions;
using Norvatia.DI.Implementation.Utility;

namespace Norvatia.DI.Extensions {
    public static class DependencyContainerCreationExtensions {
        public static object CreateSync(this IDependencyContainer dependencyContainer, Type type) {
            // The utility returns a function of the container, and it is called at once here; its
            // out value is discarded, so only the built object is used.
            var instance = InstanceProviderUtility.CreateDefaultInstanceProvider(type, out _)(dependencyContainer);

            // Injection runs after construction, so members are filled in on an object that
            // already exists.
            dependencyContainer.InjectSync(instance);

            return instance;
        }

        public static T CreateSync<T>(this IDependencyContainer dependencyContainer) where T : class {
            return (T) dependencyContainer.CreateSync(typeof(T));
        }

        /// <summary>
        /// The catch has no filter, so missing dependencies, async-only types, casting errors and
        /// provider failures all give false with a null instance.
        /// </summary>
        public static bool TryCreateSync<T>(this IDependencyContainer dependencyContainer, out T instance) where T : class {
            try {
                instance = dependencyContainer.CreateSync<T>();

                return true;
            }
            catch {
                instance = null;

                return false;
            }
        }

        public static async UniTask<object> CreateAsync(this IDependencyContainer dependencyContainer, Type type) {
            var instance = InstanceProviderUtility.CreateDefaultInstanceProvider(type, out _)(dependencyContainer);

            await dependencyContainer.InjectAsync(instance);

            return instance;
        }

        public static async UniTask<T> CreateAsync<T>(this IDependencyContainer dependencyContainer) where T : class {
            return (T) (await dependencyContainer.CreateAsync(typeof(T)));
        }

        /// <summary>
        /// An async method cannot have out parameters, so success and the instance come back
        /// together as a tuple, with null when creation fails.
        /// </summary>
        public static async UniTask<(bool Success, T instance)> TryCreateAsync<T>(this IDependencyContainer dependencyContainer) where T : class {
            try {
                var instance = await dependencyContainer.CreateAsync<T>();

                return (true, instance);
            }
            catch {
                return (false, null);
            }
        }
    }
}
