/*
 * Settings of one binding: the types it provides, the parameters its provider needs, the provider
 * function, lifecycle ownership and initialization timeout.
 */
using System;
using System.Collections.Generic;

namespace Norvatia.DI {
    public interface IBindingSettings {
        Type BindingType { get; }
        IReadOnlyCollection<Type> ProvidedTypes { get; }
        IReadOnlyCollection<Type> ProviderParameters { get; }
        Func<IDependencyContainer, object> ProviderMethod { get; }
        bool LifecycleOwnedByThisContext { get; }
        TimeSpan InitializationTimeout { get; }
    }
}
