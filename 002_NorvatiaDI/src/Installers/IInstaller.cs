/*
 * Installer contract exposing initialization state, its container, an observable of binding
 * initialization errors and install settings.
 */
using R3;

namespace Norvatia.DI.Installers {
    public interface IInstaller {
        bool Initialized { get; }
        IDependencyContainer DependencyContainer { get; }

        Observable<BindingInitializationError> OnInitializationError { get; }
        InstallSettings GetInstallSettings();
    }
}
