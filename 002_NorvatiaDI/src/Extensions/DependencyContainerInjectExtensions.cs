/*
 * Injection helpers that pass a container and an instance on to InjectionUtility. The Try forms
 * catch any exception and report it as false instead.
 */
using Cysharp.Threading.Tasks;
using Norvatia.DI.Implementation.Utility;

namespace Norvatia.DI.Extensions {
    public static class DependencyContainerInjectExtensions {
        public static void InjectSync(this IDependencyContainer dependencyContainer, object instance) {
            // The sync path always passes true as the third argument, and the async call has no
            // such argument.
            InjectionUtility.InjectSync(instance, dependencyContainer, true);
        }
        
        public static UniTask InjectAsync(this IDependencyContainer dependencyContainer, object instance) {
            return InjectionUtility.InjectAsync(instance, dependencyContainer);
        }

        public static bool TryInjectSync(this IDependencyContainer dependencyContainer, object instance) {
            try {
                dependencyContainer.InjectSync(instance);

                return true;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// Exceptions from the awaited injection are caught here as well, so the returned task
        /// completes with false and does not fault.
        /// </summary>
        public static async UniTask<bool> TryInjectAsync(this IDependencyContainer dependencyContainer, object instance) {
            try {
                await dependencyContainer.InjectAsync(instance);

                return true;
            }
            catch {
                return false;
            }
        }
    }
}
