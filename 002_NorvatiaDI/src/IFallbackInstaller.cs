/*
 * Declared in the global namespace, this interface exposes a write-only fallback installer
 * property.
 */
using Norvatia.DI.Installers;

public interface IFallbackInstaller {
    IInstaller FallbackInstaller { set; }
}
