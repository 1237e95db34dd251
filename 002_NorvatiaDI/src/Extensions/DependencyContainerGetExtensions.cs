/*
 * Lookup helpers over IDependencyContainer.TryGet. They add a typed TryGet, Get calls that throw
 * MissingDependencyException, and batch versions for lists of types. The batch Get first tries
 * every type in order. Only if that fails does it query each type again, so the exception can list
 * every missing type, not just the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Norvatia.DI.Exceptions;

namespace Norvatia.DI.Extensions {
    public static class DependencyContainerGetExtensions {
        public static bool TryGet<T>(this IDependencyContainer dependencyContainer, out T dependency) where T : class {
            var type = typeof(T);

            // The is-check makes a found object of the wrong type count as missing, so false is
            // returned instead of an invalid cast.
            if (dependencyContainer.TryGet(type, out var dependencyObject) &&
                dependencyObject is T typedDependency) {
                dependency = typedDependency;

                return true;
            }

            dependency = null;

            return false;
        }

        public static object Get(this IDependencyContainer dependencyContainer, Type type) {
            if (!dependencyContainer.TryGet(type, out var dependency)) {
                throw new MissingDependencyException(new[] { type });
            }

            return dependency;
        }

        public static T Get<T>(this IDependencyContainer dependencyContainer) where T : class {
            return (T) dependencyContainer.Get(typeof(T));
        }

        /// <summary>
        /// The array is sized before the loop and its slots are filled in order; it stops at the
        /// first missing type, so on false the array is still returned with later slots left null.
        /// </summary>
        public static bool TryGet(this IDependencyContainer dependencyContainer, IReadOnlyList<Type> types, out object[] instances) {
            instances = new object[types.Count];

            for (var index = 0; index < instances.Length; index++) {
                if (dependencyContainer.TryGet(types[index], out var instance)) {
                    instances[index] = instance;
                }
                else {
                    return false;
                }
            }

            return true;
        }

        public static object[] Get(this IDependencyContainer dependencyContainer, IReadOnlyList<Type> types) {
            return dependencyContainer.TryGet(types, out var instances)
                ? instances
                : throw new MissingDependencyException(types.Where(type => !dependencyContainer.TryGet(type, out _)).ToList());
        }
    }
}
