/*
 * Exception for an instance that lacks some required types; it keeps both the instance and the
 * missing types, and its message names the instance's runtime type and lists the missing ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Norvatia.DI.Exceptions {
    public class MissingImplementationsException : Exception {
        public object Instance { get; }
        public IReadOnlyCollection<Type> MissingImplementations { get; }

        internal MissingImplementationsException(object instance, IReadOnlyCollection<Type> missingImplementations) : base(GetMessage(instance, missingImplementations)) {
            Instance = instance;
            MissingImplementations = missingImplementations;
        }

        private static string GetMessage(object instance, IReadOnlyCollection<Type> missingImplementations) {
            // With no seed, Aggregate throws on an empty list, so callers must pass at least one
            // type; names X and Y become "X, Y".
            var missingImplementationsString = missingImplementations
                .Select(missingType => missingType.Name)
                .Aggregate((missingTypeName1, missingTypeName2) => $"{missingTypeName1}, {missingTypeName2}");

            // GetType is called on the instance, so a null instance fails here while the message
            // is being built.
            return $"Instance of type {instance.GetType().Name} does not implement some necessary types: {missingImplementationsString}";
        }
    }
}
