/*
 * Builds and initializes a container from install settings: bindings are collected, linked into a
 * dependency graph, then initialized by DependencyInitializer, and the container is returned only
 * after that awaited step completes.
 */
using Cysharp.Threading.Tasks;
using Norvatia.DI.Implementation.Utility;
using Norvatia.DI.Installers;

namespace Norvatia.DI.Implementation.Services
{
    internal class DependencyContainerFactory
    {
        public async UniTask<DependencyContainer> CreateAsync(InstallSettings installSettings)
        {
            // Created first because the default IDependencyContainer binding hands out this same
            // instance to dependants.
            var dependencyContainer = new DependencyContainer();
            
            var bindingFactory = new BindingCollectionFactory();
            var bindings = bindingFactory.Create(installSettings, dependencyContainer);
            
            var graphFactory = new BindingGraphFactory();
            var dependencyGraph = graphFactory.BuildDependencyGraph(bindings);
            
            var initializationSequencer = new DependencyInitializer(dependencyContainer, dependencyGraph, installSettings.OnInitializationErrorSubject);
            await initializationSequencer.InitializeDependencies();
            
            return dependencyContainer;
        }
    }
}
