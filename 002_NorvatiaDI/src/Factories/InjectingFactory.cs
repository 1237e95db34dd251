/*
 * Creates instances of T on demand and injects them with a container that is handed in later. The
 * constructor builds an instance provider for T once. The DI system reads GetDependencies to learn
 * what the factory needs and then calls Inject. Only after that can CreateSync or CreateAsync run,
 * since both pass the stored container to the provider and to injection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Norvatia.DI.Implementation.Utility;
using UnityEngine.Scripting;

namespace Norvatia.DI.Factories
{
    internal class InjectingFactory<T> : IFactory<T>, IExplicitlyInjectable where T : class
    {
        private readonly Func<IDependencyContainer, object> _instanceProvider;
        private readonly bool _hasAsyncInjection;

        private IDependencyContainer _dependencyContainer;

        /// <summary>
        /// Preserve keeps this parameterless constructor from being removed by Unity code
        /// stripping, since it may only be reached through reflection.
        /// </summary>
        [Preserve]
        public InjectingFactory()
        {
            _instanceProvider = InstanceProviderUtility.CreateDefaultInstanceProvider(typeof(T), out var requiredTypes);
            InjectionUtility.GetInjectionParameterTypes(typeof(T), out _hasAsyncInjection);
        }

        [Inject]
        // ReSharper disable once UnusedMember.Global
        // Used by the dependency injection system to get the dependencies
        public static IReadOnlyCollection<Type> GetDependencies()
        {
            // Only the out list of required types is wanted here; the returned provider is
            // dropped.
            InstanceProviderUtility.CreateDefaultInstanceProvider(typeof(T), out var requiredTypes);
            // The hash set merges injection parameter types and provider requirements, so a type
            // that appears in both is listed once.
            return InjectionUtility.GetInjectionParameterTypes(typeof(T), out _)
                .Concat(requiredTypes)
                .ToHashSet();
        }

        public void Inject(IDependencyContainer dependencyContainer)
        {
            _dependencyContainer = dependencyContainer;
        }

        public T CreateSync()
        {
            object instance = _instanceProvider.Invoke(_dependencyContainer);
            InjectionUtility.InjectSync(instance, _dependencyContainer, _hasAsyncInjection);
            return (T)instance;
        }

        public async UniTask<T> CreateAsync()
        {
            object instance = _instanceProvider.Invoke(_dependencyContainer);
            await instance.InjectAsync(_dependencyContainer);
            return (T)instance;
        }
    }
}
