/*
 * Contract for types that take their dependencies from a container through an explicit Inject
 * call.
 */
namespace Norvatia.DI {
    public interface IExplicitlyInjectable {
        void Inject(IDependencyContainer dependencyContainer);
    }
}
