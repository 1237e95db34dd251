/*
 * Injects dependencies into objects by reflection over members marked with InjectAttribute:
 * instance and static fields, void instance methods, instance methods returning Task or UniTask,
 * and static methods that return a list of extra dependency types. GetInjectionParameterTypes
 * reports the types such an object needs without touching an instance, while InjectSync and
 * InjectAsync fill one. Injection runs in a fixed order: fields, then void methods, then
 * IExplicitlyInjectable.Inject, and, only in the async path, the async methods last, all started
 * together. Each call reflects over the type again; nothing is cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using Cysharp.Threading.Tasks;

using JetBrains.Annotations;

using Norvatia.DI.Exceptions;
using Norvatia.DI.Extensions;

namespace Norvatia.DI.Implementation.Utility
{
    static class InjectionUtility
    {
        /// <summary>
        /// Matched by exact type, so methods returning Task&lt;T&gt; or UniTask&lt;T&gt; are not
        /// treated as async injection methods.
        /// </summary>
        static readonly HashSet<Type> AsyncReturnTypes = new HashSet<Type>
        {
            typeof(UniTask),
            typeof(Task)
        };

        public static IReadOnlyCollection<Type> GetInjectionParameterTypes(Type type, out bool hasAsyncInjection)
        {
            // ToHashSet removes duplicates across sources: an [Inject] IFoo field plus an [Inject]
            // void Init(IFoo a, IBar b) gives {IFoo, IBar}. hasAsyncInjection is assigned while
            // the Concat arguments are built, before this returns.
            return GetFieldInjectionParameterTypes(type)
                .Concat(GetSyncMethodInjectionParameterTypes(type))
                .Concat(GetAsyncMethodInjectionParameterTypes(type, out hasAsyncInjection))
                .Concat(GetExplicitInjectionParameterTypes(type))
                .ToHashSet();
        }

        public static void InjectSync(object instance, IDependencyContainer dependencyContainer, bool checkForAsyncInjection = true)
        {
            // The sync path never runs async inject methods, so a type that has any is rejected
            // with MissingAsyncInjectionException instead of being left partly injected.
            if (checkForAsyncInjection)
            {
                Type type = instance.GetType();
                _ = GetAsyncMethodInjectionParameterTypes(type, out bool hasAsyncInjection);
                if (hasAsyncInjection)
                {
                    throw new MissingAsyncInjectionException(type);
                }
            }

            InjectFields(instance, dependencyContainer);
            InjectSyncMethods(instance, dependencyContainer);
            InjectExplicitly(instance, dependencyContainer);
        }

        public static UniTask InjectAsync(this object instance, IDependencyContainer dependencyContainer)
        {
            // false skips the async check, since the async methods are run right after the sync
            // steps.
            InjectSync(instance, dependencyContainer, false);

            return InjectAsyncMethods(instance, dependencyContainer);
        }

        private static IEnumerable<Type> GetFieldInjectionParameterTypes(Type type)
        {
            IReadOnlyCollection<FieldInfo> fields = GetInjectedFields(type);
            if (fields.Count == 0)
            {
                return Type.EmptyTypes;
            }

            return fields.Select(field => field.FieldType);
        }

        private static IEnumerable<Type> GetSyncMethodInjectionParameterTypes(Type type)
        {
            IReadOnlyCollection<MethodInfo> methods = GetSyncInjectionMethods(type);
            if (methods.Count == 0)
            {
                return Type.EmptyTypes;
            }

            return methods
                .SelectMany(method => method.GetParameters())
                .Select(parameter => parameter.ParameterType);
        }

        private static IEnumerable<Type> GetAsyncMethodInjectionParameterTypes(Type type, out bool hasAsyncInjection)
        {
            IReadOnlyCollection<MethodInfo> methods = GetAsyncInjectionMethods(type);
            hasAsyncInjection = methods.Count > 0;
            if (!hasAsyncInjection)
            {
                return Type.EmptyTypes;
            }

            return methods
                .SelectMany(method => method.GetParameters())
                .Select(parameter => parameter.ParameterType);
        }

        private static IEnumerable<Type> GetExplicitInjectionParameterTypes(Type type)
        {
            IReadOnlyCollection<MethodInfo> methods = GetImplicitInjectionDependenciesMethods(type);
            if (methods.Count == 0)
            {
                return Type.EmptyTypes;
            }

            // Each matching static method is invoked with no arguments, so it must take none;
            // SelectMany is lazy and runs the methods only when the caller enumerates, which
            // ToHashSet in GetInjectionParameterTypes does.
            return methods
                .SelectMany(method => (IReadOnlyCollection<Type>)method.Invoke(null, Array.Empty<object>()));
        }

        private static void InjectFields(object instance, IDependencyContainer dependencyContainer)
        {
            IReadOnlyCollection<FieldInfo> fields = GetInjectedFields(instance.GetType());

            foreach (FieldInfo field in fields)
            {
                // GetAllFields includes static fields, so a static [Inject] field is set too, once
                // per injected instance.
                field.SetValue(instance, dependencyContainer.Get(field.FieldType));
            }
        }

        private static void InjectSyncMethods(object instance, IDependencyContainer dependencyContainer)
        {
            IReadOnlyCollection<MethodInfo> methods = GetSyncInjectionMethods(instance.GetType());

            foreach (MethodInfo method in methods)
            {
                List<Type> parameterTypes = method.GetParameters()
                    .Select(parameter => parameter.ParameterType)
                    .ToList();

                // The argument array is built from the parameter types listed in the method's
                // declaration order.
                method.Invoke(instance, dependencyContainer.Get(parameterTypes));
            }
        }

        private static void InjectExplicitly(object instance, IDependencyContainer dependencyContainer)
        {
            if (instance is IExplicitlyInjectable explicitlyInjectable)
            {
                explicitlyInjectable.Inject(dependencyContainer);
            }
        }

        private static UniTask InjectAsyncMethods(object instance, IDependencyContainer dependencyContainer)
        {
            // ToList invokes every async method before any is awaited, so they run concurrently
            // and the result completes only when all have finished.
            List<UniTask> injectTasks = GetAsyncInjectionMethods(instance.GetType())
                .Select(method =>
                {
                    List<Type> parameterTypes = method.GetParameters()
                        .Select(parameter => parameter.ParameterType)
                        .ToList();

                    object asyncRet = method.Invoke(instance, dependencyContainer.Get(parameterTypes));

                    // A Task is converted to UniTask so both kinds can be combined by WhenAll; any
                    // other return value throws.
                    UniTask asyncTask = asyncRet switch
                    {
                        UniTask task => task,
                        Task task => task.AsUniTask(true),
                        _ => throw new Exception("Unexpected async return type")
                    };

                    return asyncTask;
                })
                .ToList();

            if (injectTasks.Count > 0)
            {
                return UniTask.WhenAll(injectTasks);
            }

            return UniTask.CompletedTask;
        }

        private static IReadOnlyCollection<FieldInfo> GetInjectedFields(Type type)
        {
            return GetAllFields(type)
                .Where(field => field.GetCustomAttribute<InjectAttribute>() != null)
                .ToList();
        }

        private static IReadOnlyCollection<MethodInfo> GetSyncInjectionMethods(Type type)
        {
            // With these flags GetMethods returns public and non-public instance methods,
            // including inherited public and protected ones but not private methods declared on
            // base classes; only non-abstract void methods count as sync injection.
            return type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(method =>
                    method.GetCustomAttribute<InjectAttribute>() != null &&
                    !method.IsAbstract &&
                    method.ReturnType == typeof(void))
                .ToList();
        }

        private static IReadOnlyCollection<MethodInfo> GetAsyncInjectionMethods(Type type)
        {
            return type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(method =>
                    method.GetCustomAttribute<InjectAttribute>() != null &&
                    !method.IsAbstract &&
                    AsyncReturnTypes.Contains(method.ReturnType))
                .ToList();
        }

        private static IReadOnlyCollection<MethodInfo> GetImplicitInjectionDependenciesMethods(Type type)
        {
            // Static methods whose return type is assignable to IReadOnlyCollection<Type>; they
            // add types to GetInjectionParameterTypes but are never called by InjectSync or
            // InjectAsync.
            return type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(method =>
                    method.GetCustomAttribute<InjectAttribute>() != null &&
                    !method.IsAbstract &&
                    typeof(IReadOnlyCollection<Type>).IsAssignableFrom(method.ReturnType))
                .ToList();
        }

        public static IEnumerable<FieldInfo> GetAllFields(Type type)
        {
            // Because this is an iterator, the null check runs when enumeration starts, not when
            // the method is called.
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            while (type != null)
            {
                // DeclaredOnly combined with the walk up BaseType yields each field once, from the
                // class that declares it, including private fields of base classes, up to and
                // including System.Object.
                foreach (FieldInfo field in type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance |
                                                           BindingFlags.Static | BindingFlags.Public |
                                                           BindingFlags.NonPublic))
                {
                    yield return field;
                }

                type = type.BaseType;
            }
        }
    }
}
