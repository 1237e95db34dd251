/*
 * Minimal container contract: lookup by type, plus the set of types the container can provide.
 */
using System;
using System.Collections.Generic;

namespace Norvatia.DI {
    public interface IDependencyContainer {
        bool TryGet(Type type, out object dependency);

        IReadOnlyCollection<Type> GetProvidedTypes();
    }
}
