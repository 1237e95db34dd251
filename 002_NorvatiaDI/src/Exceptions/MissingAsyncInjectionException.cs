/*
 * Exception for a type whose instance could not be fully initialized synchronously; it keeps that
 * type and builds its message from it before the base constructor runs.
 */
using System;

namespace Norvatia.DI.Exceptions {
    public class MissingAsyncInjectionException : Exception {
        public Type Type { get; }

        internal MissingAsyncInjectionException(Type type) : base(GetMessage(type)) {
            Type = type;
        }
        
        private static string GetMessage(Type type) {
            return $"An instance of {type} could not be fully initialized in a synchronous context. Make sure to use Async injection for this type.";
        }
    }
}
