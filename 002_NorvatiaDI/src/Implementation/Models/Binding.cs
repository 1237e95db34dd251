/*
 * Data for one bound dependency. The provider builds the instance, and ProvidedTypes are the keys
 * it is registered under. LifecycleOwnedByThisContext decides whether this context injects and
 * disposes the instance.
 */
using System;
using System.Collections.Generic;
using Norvatia.DI.Installers;

namespace Norvatia.DI.Implementation.Models
{
    internal class Binding
    {
        public Type InstanceType { get; set; }
        public string DisplayName { get; set; }
        public int BindOrder { get; set; }
        public Func<IDependencyContainer, object> InstanceProvider { get; set; }
        public IReadOnlyCollection<Type> RequiredTypes { get; set; }
        public IReadOnlyCollection<Type> ProvidedTypes { get; set; }
        public bool LifecycleOwnedByThisContext { get; set; }
        public TimeSpan InitializationTimeout { get; set; }
    }
}
