/*
 * Builds the default factory delegate for a bound type and reports which types it needs from the
 * container. Component types are created by adding them to an object from IMonoContainer; other
 * types are built through reflection from a constructor chosen by GetConstructor, with warnings
 * about IL2CPP stripping for generic types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Norvatia.DI.Extensions;
using Norvatia.DI.Implementation.Services;
using Norvatia.Logging;
using UnityEngine;
using UnityEngine.Scripting;
using Object = UnityEngine.Object;

namespace Norvatia.DI.Implementation.Utility
{
    internal static class InstanceProviderUtility
    {
        public static Func<IDependencyContainer, object> CreateDefaultInstanceProvider(Type type, out IReadOnlyCollection<Type> parameterTypes)
        {
            // Component subclasses skip constructor lookup entirely and depend only on
            // IMonoContainer.
            if (typeof(Component).IsAssignableFrom(type))
            {
                return CreateMonoConstructor(type, out parameterTypes);
            }

            return CreateConstructor(type, out parameterTypes);
        }

        private static Func<IDependencyContainer, object> CreateMonoConstructor(Type type, out IReadOnlyCollection<Type> parameterTypes)
        {
            parameterTypes = new[] { typeof(IMonoContainer) };
            return dependencyContainer =>
            {
                var monoContainer = dependencyContainer.Get<IMonoContainer>();
                // Example: a type named PlayerView gets a container named "[PlayerView]".
                var containerName = $"[{type.Name}]";
                var container = monoContainer.CreateContainer(containerName);
                var mono = container.AddComponent(type);
                return mono;
            };
        }

        private static Func<IDependencyContainer, object> CreateConstructor(Type type, out IReadOnlyCollection<Type> parameterTypes)
        {
            var constructor = GetConstructor(type);
            // Reported as a set, so repeated parameter types appear once; e.g. (ILog a, ILog b)
            // reports only ILog.
            parameterTypes = constructor.GetParameters().Select(parameter => parameter.ParameterType).ToHashSet();
            return dependencyContainer =>
            {
                // The call re-reads the full parameter list with duplicates and order kept, so the
                // argument array matches the constructor signature: the example above requests
                // [ILog, ILog].
                var constructorParameterTypes = constructor.GetParameters().Select(parameter => parameter.ParameterType).ToList();
                var parameters = dependencyContainer.Get(constructorParameterTypes);
                var instance = constructor.Invoke(parameters);
                return instance;
            };
        }

        private static ConstructorInfo GetConstructor(Type type)
        {
            // Non-public constructors count too, so a type with only a private constructor still
            // gets one.
            const BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic;
            var constructors = type.GetConstructors(bindingFlags);
            
            if (constructors.Length == 0)
            {
                // The throw happens for any type without constructors; the stripping warning is
                // added only for generic types.
                if (type.IsGenericType)
                {
                    Logger.LogWarning($"Generic type {type.Name} may be missing constructors due to IL2CPP stripping." +
                                      $"Use the PreserveAttribute to avoid this issue.");
                }
                throw new Exception($"Type {type} doesn't have constructors");
            }

            // For generic types this only warns when any constructor lacks PreserveAttribute;
            // construction still goes ahead.
            if (type.IsGenericType)
            {
                // Because of constructor stripping, generic types
                // might have all of their non default constructors stripped in IL2CPP
                if (constructors.Any(constructor =>
                    {
                        var hasPreserveAttribute =
                            constructor.CustomAttributes.Any(attribute =>
                                attribute.AttributeType == typeof(PreserveAttribute));
                        return !hasPreserveAttribute;
                    }))
                {
                    Logger.LogWarning($"Generic type {type.Name} has constructors that are not preserved during" +
                                      $" IL2CPP stripping and will be missing from the build which might break DI initialization." +
                                      $" Add the PreserveAttribute to all constructors.");
                }
            }

            // With several constructors the first array entry is used; nothing here compares them.
            var constructor = constructors[0];
            return constructor;
        }
    }
}
