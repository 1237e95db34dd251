/*
 * Stores resolved instances by exact type and the disposables to release with them; lookups read
 * only InitializedDependencies, so nothing resolves until something stores it there.
 */
using System;
using System.Collections.Generic;
using Norvatia.DI.Extensions;

namespace Norvatia.DI.Implementation.Services
{
    internal class DependencyContainer : IDependencyContainer, IDisposable
    {
        public Dictionary<Type, object> InitializedDependencies { get; } = new();
        public ICollection<IDisposable> Disposables { get; } = new List<IDisposable>();


        public bool TryGet(Type type, out object dependency)
        {
            return InitializedDependencies.TryGetValue(type, out dependency);
        }

        public IReadOnlyCollection<Type> GetProvidedTypes()
        {
            // Returns the live key collection, so it reflects entries added or cleared later.
            return InitializedDependencies.Keys;
        }

        /// <summary>
        /// Disposes registered objects in list order, then clears both collections so later lookups
        /// fail.
        /// </summary>
        public void Dispose()
        {
            foreach (var disposable in Disposables)
            {
                disposable.Dispose();
            }

            InitializedDependencies.Clear();
            Disposables.Clear();
        }
    }
}
