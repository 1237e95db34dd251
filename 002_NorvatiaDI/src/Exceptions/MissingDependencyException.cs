/*
 * Exception listing the types a dependency container could not supply; it keeps the collection and
 * joins the types' short names, not their full names, into one message.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Norvatia.DI.Exceptions {
    public class MissingDependencyException : Exception {
        public IReadOnlyCollection<Type> MissingDependencies { get; }

        internal MissingDependencyException(IReadOnlyCollection<Type> missingDependencies) : base(GetMessage(missingDependencies)) {
            MissingDependencies = missingDependencies;
        }

        private static string GetMessage(IReadOnlyCollection<Type> missingDependencies) {
            // Aggregate has no seed, so it throws on an empty collection and at least one type
            // must be passed; names A, B, C join as "A, B, C".
            var missingDependenciesString = missingDependencies
                .Select(missingType => missingType.Name)
                .Aggregate((missingTypeName1, missingTypeName2) => $"{missingTypeName1}, {missingTypeName2}");

            return $"Dependency container could not provide instances for some types: {missingDependenciesString}";
        }
    }
}
