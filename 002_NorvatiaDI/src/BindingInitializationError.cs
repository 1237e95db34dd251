/*
 * Pairs a binding's display name with the exception raised while initializing it, so failures can
 * be reported per binding.
 */
using System;

namespace Norvatia.DI
{
    public class BindingInitializationError
    {
        public string BindingDisplayName { get; }
        public Exception Exception { get; }

        public BindingInitializationError(string bindingDisplayName, Exception exception)
        {
            BindingDisplayName = bindingDisplayName;
            Exception = exception;
        }
    }
}
