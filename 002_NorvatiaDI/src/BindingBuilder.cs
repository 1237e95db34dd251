/*
 * Collects, through chained calls, the settings for one binding of T: the types it is provided as,
 * the provider delegate with the dependency types it needs, whether this context owns the
 * lifecycle, and an initialization timeout. Every method returns the same builder, so calls can be
 * chained in any order, but each From call overwrites the provider, its parameter list and the
 * lifecycle flag set by an earlier one. The results can be read only through the explicit
 * IBindingSettings members, which expose the private properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norvatia.DI.Extensions;
using Norvatia.Logging;

namespace Norvatia.DI
{
    public class BindingBuilder<T> : IBindingSettings where T : class
    {
        Type IBindingSettings.BindingType => BindingType;
        private Type BindingType { get; }

        /// <summary>
        /// Starts with T itself, added in the constructor; To and NotTo grow and shrink it, and
        /// because it is a set, adding the same type twice keeps one entry.
        /// </summary>
        private HashSet<Type> ProvidedTypes { get; } = new();

        IReadOnlyCollection<Type> IBindingSettings.ProviderParameters => ProviderParameters;
        private IReadOnlyCollection<Type> ProviderParameters { get; set; }
        Func<IDependencyContainer, object> IBindingSettings.ProviderMethod => ProviderMethod;
        private Func<IDependencyContainer, object> ProviderMethod { get; set; }
        bool IBindingSettings.LifecycleOwnedByThisContext => LifecycleOwnedByThisContext;
        /// <summary>
        /// Defaults to true, but every From overload assigns it from its useDiLifecycle argument.
        /// </summary>
        private bool LifecycleOwnedByThisContext { get; set; } = true;
        TimeSpan IBindingSettings.InitializationTimeout => InitializationTimeout;
        private TimeSpan InitializationTimeout { get; set; } = TimeSpan.FromSeconds(10);

        internal BindingBuilder()
        {
            BindingType = typeof(T);
            ProvidedTypes.Add(BindingType);
        }

        public BindingBuilder<T> WithTimeout(TimeSpan timeout)
        {
            InitializationTimeout = timeout;
            return this;
        }

        public BindingBuilder<T> FromInstance<TImplementation>(TImplementation instance, bool useDiLifecycle)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            // The instance is captured in a closure and returned on each call; the empty parameter
            // list records that it depends on nothing.
            return FromMethod(_ => instance, Type.EmptyTypes, useDiLifecycle);
        }

        /// <summary>
        /// Shared sink for all public From overloads: the parameters collection lists the types the
        /// method will pull from the container, kept beside the delegate so they can be read
        /// through IBindingSettings without running it.
        /// </summary>
        internal BindingBuilder<T> FromMethod(
            Func<IDependencyContainer, object> method,
            IReadOnlyCollection<Type> parameters,
            bool useDiLifecycle)
        {
            ProviderMethod = method;
            ProviderParameters = parameters;
            LifecycleOwnedByThisContext = useDiLifecycle;
            return this;
        }

        public BindingBuilder<T> FromMethod(Func<T> method, bool useDiLifecycle)
        {
            if (method == null)
            {
                throw new ArgumentNullException(nameof(method));
            }

            return FromMethod(_ => method(), Type.EmptyTypes, useDiLifecycle);
        }

        public BindingBuilder<T> FromMethod<T1>(Func<T1, T> method, bool useDiLifecycle) where T1 : class
        {
            if (method == null)
            {
                throw new ArgumentNullException(nameof(method));
            }

            // Dependencies are resolved from the container each time the provider runs, not now;
            // the typeof list mirrors those Get calls so the binding declares what it needs.
            return FromMethod(dependencyContainer => method(dependencyContainer.Get<T1>()), new[]
            {
                typeof(T1)
            }, useDiLifecycle);
        }

        public BindingBuilder<T> FromMethod<T1, T2>(Func<T1, T2, T> method, bool useDiLifecycle)
            where T1 : class where T2 : class
        {
            if (method == null)
            {
                throw new ArgumentNullException(nameof(method));
            }

            return FromMethod(dependencyContainer => method(dependencyContainer.Get<T1>(), dependencyContainer.Get<T2>()),
                new[]
                {
                    typeof(T1), typeof(T2)
                }, useDiLifecycle);
        }

        public BindingBuilder<T> FromMethod<T1, T2, T3>(Func<T1, T2, T3, T> method, bool useDiLifecycle)
            where T1 : class where T2 : class where T3 : class
        {
            if (method == null)
            {
                throw new ArgumentNullException(nameof(method));
            }

            return FromMethod(
                dependencyContainer => method(dependencyContainer.Get<T1>(), dependencyContainer.Get<T2>(),
                    dependencyContainer.Get<T3>()), new[] { typeof(T1), typeof(T2), typeof(T3) }, useDiLifecycle);
        }

        public BindingBuilder<T> FromMethod<T1, T2, T3, T4>(Func<T1, T2, T3, T4, T> method, bool useDiLifecycle)
            where T1 : class where T2 : class where T3 : class where T4 : class
        {
            if (method == null)
            {
                throw new ArgumentNullException(nameof(method));
            }

            return FromMethod(
                dependencyContainer => method(dependencyContainer.Get<T1>(), dependencyContainer.Get<T2>(),
                    dependencyContainer.Get<T3>(), dependencyContainer.Get<T4>()),
                new[] { typeof(T1), typeof(T2), typeof(T3), typeof(T4) }, useDiLifecycle);
        }

        internal BindingBuilder<T> To(Type type)
        {
            // Accepts a type only if a T can be assigned to it, such as an interface or base class
            // of T; for example, with T = Player implementing IActor, To<IActor>() adds IActor
            // while To<string>() only logs a warning.
            if (!type.IsAssignableFrom(BindingType))
            {
                Logger.LogWarning($"{type} is not assignable from {BindingType}, skipping");
                return this;
            }

            ProvidedTypes.Add(type);
            return this;
        }

        internal BindingBuilder<T> NotTo(Type type)
        {
            // Removing a type that was never provided, or was already removed, leaves the set
            // unchanged and only logs.
            if (!ProvidedTypes.Remove(type))
            {
                Logger.LogWarning($"{type} is not provided by this binding, skipping removal");
            }

            return this;
        }

        public BindingBuilder<T> To<TImplementation>()
            => To(typeof(TImplementation));

        public BindingBuilder<T> ToInterfaces()
        {
            // Every interface T implements passes the assignability check in To, so each one is
            // added.
            Type[] interfaces = BindingType.GetInterfaces();
            foreach (Type @as in interfaces)
            {
                To(@as);
            }

            return this;
        }

        public BindingBuilder<T> NotTo<TImplementation>()
            => NotTo(typeof(TImplementation));

        public BindingBuilder<T> NotToSelf() => NotTo(BindingType);

        public BindingBuilder<T> NotToAll()
        {
            // Iterates over a copy because NotTo removes from the same HashSet, and changing a set
            // while enumerating it throws.
            foreach (Type providedType in ProvidedTypes.ToList())
            {
                NotTo(providedType);
            }

            return this;
        }

        IReadOnlyCollection<Type> IBindingSettings.ProvidedTypes => ProvidedTypes;
    }
}
