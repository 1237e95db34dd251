/*
 * Exception for a binding whose instance provider returned null; its message names the binding's
 * display name and instance type.
 */
using System;
using Norvatia.DI.Implementation.Models;

namespace Norvatia.DI.Exceptions {
    public class NullDependencyException : Exception {
        /// <summary>
        /// The binding is held privately and is not exposed through any member shown here.
        /// </summary>
        private readonly Binding _binding;

        internal NullDependencyException(Binding binding) : base(GetMessage(binding)) {
            _binding = binding;
        }

        private static string GetMessage(Binding binding) {
            return $"Binding {binding.DisplayName} instance provider returned null. See binding details for {binding.InstanceType}.";
        }
    }
}
