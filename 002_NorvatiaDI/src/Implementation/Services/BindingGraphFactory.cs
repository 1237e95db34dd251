using System;
using System.Collections.Generic;
using Norvatia.DI.Implementation.Graph;
using Norvatia.DI.Implementation.Models;
using Norvatia.Logging;

namespace Norvatia.DI.Implementation.Services
{
    internal class BindingGraphFactory
    {
        /// <summary>
        /// Builds a dependency resolver graph where the directed edge A->B represents dependant B requiring dependency A,
        /// and verifies that all bindings have their required dependencies available.
        /// </summary>
        /// <param name="bindings"> Bindings to inspect. </param>
        public DirectedGraph<Binding> BuildDependencyGraph(IReadOnlyCollection<Binding> bindings)
        {
            var dependencyGraph = new DirectedGraph<Binding>();
            foreach (var binding in bindings)
            {
                dependencyGraph.AddVertex(binding);
            }

            var typeProviderMap = new Dictionary<Type, Binding>();
            foreach (var binding in bindings)
            {
                foreach (var type in binding.ProvidedTypes)
                {
                    // Add throws on a type provided twice; the collection gives each type to one binding.
                    typeProviderMap.Add(type, binding);
                }
            }
            
            foreach (var dependantBinding in bindings)
            {
                foreach (var dependencyType in dependantBinding.RequiredTypes)
                {
                    if (typeProviderMap.TryGetValue(dependencyType, out var dependencyBinding))
                    {
                        dependencyGraph.AddEdge(dependencyBinding, dependantBinding);
                    }
                    else
                    {
                        Logger.LogError($"Missing provider for dependency: {dependencyType.Name} ({dependencyType})" +
                                        $"\nto binding: {dependantBinding.DisplayName}");
                    }
                }
            }

            return dependencyGraph;
        }
    }
}
