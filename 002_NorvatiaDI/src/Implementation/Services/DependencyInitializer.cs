/*
 * Initializes bindings in dependency order, like a topological sort. Edges run from a binding to
 * the bindings that need it. Bindings with no incoming edges start in the queue, and the others
 * get a count of unmet requirements. Each registered binding lowers the counts of its dependants
 * and queues those that reach zero, while asynchronous injections run at the same time. Bindings
 * that are never reached are reported at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using R3;
using Norvatia.DI.Exceptions;
using Norvatia.DI.Implementation.Graph;
using Norvatia.DI.Implementation.Models;
using Norvatia.DI.Implementation.Utility;
using Norvatia.Logging;

namespace Norvatia.DI.Implementation.Services
{
    internal class DependencyInitializer
    {
        private readonly DependencyContainer _dependencyContainer;
        private readonly DirectedGraph<Binding> _dependencyGraph;
        /// <summary>
        /// Holds only the bindings that are still waiting, since an entry is removed when it
        /// reaches zero. What remains after the loop is the set that was never reached.
        /// </summary>
        private readonly Dictionary<Binding, int> _requirementsLeftForBinding;
        private readonly Queue<Binding> _initializationQueue;
        private readonly Subject<BindingInitializationError> _onInitializationError;
        
        /// <summary>
        /// Counts the InitializeAsync calls still running, which keeps the outer loop alive while
        /// the queue is empty.
        /// </summary>
        private int _asyncInitializedCount;

        public DependencyInitializer(DependencyContainer dependencyContainer, DirectedGraph<Binding> dependencyGraph, Subject<BindingInitializationError> onInitializationError)
        {
            _dependencyContainer = dependencyContainer;
            _dependencyGraph = dependencyGraph;
            _onInitializationError = onInitializationError;

            IEnumerable<Binding> dependenciesWithoutRequirements = _dependencyGraph.VerticesByValue.Values
                .Where(vertex => vertex.IncomingEdges.Count == 0)
                .Select(requirementsLeft => requirementsLeft.Value);
            _initializationQueue = new Queue<Binding>(dependenciesWithoutRequirements);

            // Each count starts at the number of incoming edges. For example, a binding that needs
            // A and B starts at 2, drops to 1 when A registers and to 0 when B registers, and is
            // then queued.
            _requirementsLeftForBinding = _dependencyGraph.VerticesByValue.Values
                .Where(vertex => vertex.IncomingEdges.Count > 0)
                .ToDictionary(
                    vertex => vertex.Value,
                    vertex => vertex.IncomingEdges.Count);

            _asyncInitializedCount = 0;
        }

        public async UniTask InitializeDependencies()
        {
            while (_initializationQueue.Count > 0 || _asyncInitializedCount > 0)
            {
                while (_initializationQueue.Count > 0)
                {
                    Binding binding = _initializationQueue.Dequeue();
                    // A binding this context does not own is registered at once without injection,
                    // and any exception from GetInstance here goes to the caller.
                    if (!binding.LifecycleOwnedByThisContext)
                    {
                        RegisterInitialized(binding);
                    }
                    else
                    {
                        // The counter is raised before the first await inside InitializeAsync, so
                        // the loop condition already counts this call.
                        InitializeAsync(binding).Forget();
                    }
                }

                // Yields a frame so pending injections can finish and queue their dependants.
                await UniTask.Yield();
            }

            CheckCycleInUninitializedDependencies();
        }

        private void CheckCycleInUninitializedDependencies()
        {
            if (_requirementsLeftForBinding.Count == 0)
            {
                return;
            }

            // Searches the whole graph, not only the waiting bindings. The logged path reads like
            // "A\n-> B\n-> A".
            List<Binding> cycle = GraphUtility.FindCycle(_dependencyGraph);
            if (cycle != null)
            {
                string cycleString = cycle
                    .Select(binding => binding.InstanceType.Name)
                    .Aggregate((name1, name2) => $"{name1}\n-> {name2}");
                Logger.LogError($"Found a cycle during dependency initialization:\n{cycleString}");
            }

            string missingDependencies = _requirementsLeftForBinding.Keys
                .Select(binding => binding.InstanceType.Name)
                .Aggregate((name1, name2) => $"{name1}\n{name2}");
            Logger.LogError($"The following types are not provided due to initialization errors or circular dependencies:\n{missingDependencies}");
        }

        private async UniTask InitializeAsync(Binding binding)
        {
            try
            {
                // The increment sits inside the try so the finally always matches it with a
                // decrement, even when GetInstance throws.
                _asyncInitializedCount++;

                object dependency = GetInstance(binding);
                // UniTask's Timeout throws a TimeoutException past the limit, measured in real
                // time so time scale does not affect it. The general catch handles that exception.
                await dependency.InjectAsync(_dependencyContainer).Timeout(binding.InitializationTimeout, DelayType.Realtime);

                // Registration changes the queue and the counts that the loop reads, so it runs on
                // the main thread wherever injection resumed.
                await UniTask.SwitchToMainThread();

                RegisterInitializedDependency(binding, dependency);
            }
            catch (MissingDependencyException exception)
            {
                // Check if the manually added dependencies would have solved the missing dependency
                if (exception.MissingDependencies.Except(binding.RequiredTypes).ToList().Count > 0)
                {
                    // Reached when injection asked for types outside RequiredTypes, which the
                    // graph had no edges for.
                    Logger.LogError(
                        $"Unexpected required dependencies during the initialization of {binding.DisplayName}.\n" +
                        "Check if the type is bound with a From method. From methods do not support any parameters during injection.");
                    _onInitializationError.OnNext(new BindingInitializationError(binding.DisplayName, exception));
                    return;
                }

                Logger.LogError($"An error occurred during the initialization of {binding.DisplayName}\n\n{exception}");
                _onInitializationError.OnNext(new BindingInitializationError(binding.DisplayName, exception));
            }
            catch (Exception exception)
            {
                Logger.LogError($"An error occurred during the initialization of {binding.DisplayName}\n\n{exception}");
                // A failed binding is never registered, so its dependants keep a nonzero count and
                // appear in the final report.
                _onInitializationError.OnNext(new BindingInitializationError(binding.DisplayName, exception));
            }
            finally
            {
                _asyncInitializedCount--;
            }
        }

        private void RegisterInitialized(Binding binding)
        {
            object dependency = GetInstance(binding);
            RegisterInitializedDependency(binding, dependency);
        }

        private object GetInstance(Binding binding)
        {
            object instance = binding.InstanceProvider(_dependencyContainer);

            if (instance == null)
            {
                throw new NullDependencyException(binding);
            }

            // All provided types that the instance does not implement are collected into one
            // exception.
            if (binding.ProvidedTypes.Any(type => !type.IsInstanceOfType(instance)))
            {
                List<Type> missingImplementations = binding.ProvidedTypes
                    .Where(implementation => !implementation.IsInstanceOfType(instance))
                    .ToList();
                throw new MissingImplementationsException(instance, missingImplementations);
            }

            return instance;
        }

        private void RegisterInitializedDependency(Binding binding, object dependency)
        {
            // Only instances whose lifecycle belongs to this context are disposed with it.
            if (binding.LifecycleOwnedByThisContext && dependency is IDisposable disposable)
            {
                _dependencyContainer.Disposables.Add(disposable);
            }

            foreach (Type type in binding.ProvidedTypes)
            {
                _dependencyContainer.InitializedDependencies.Add(type, dependency);
            }

            IEnumerable<Binding> dependantBindings = _dependencyGraph.VerticesByValue[binding].OutgoingEdges
                .Select(vertex => vertex.Value);
            foreach (Binding dependant in dependantBindings)
            {
                // There is one decrement per requirement, because edge sets hold no duplicates.
                _requirementsLeftForBinding[dependant]--;
                if (_requirementsLeftForBinding[dependant] == 0)
                {
                    _requirementsLeftForBinding.Remove(dependant);
                    _initializationQueue.Enqueue(dependant);
                }
            }
        }
    }
}
