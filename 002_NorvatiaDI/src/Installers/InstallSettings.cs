/*
 * Holds an installer's bindings, sub-installers and fallback installers, each defaulting to an
 * empty array, plus an error subject that stays null unless set.
 */
using System;
using System.Collections.Generic;

using R3;

namespace Norvatia.DI.Installers
{
    public class InstallSettings
    {
        public IReadOnlyCollection<IBindingSettings> Bindings { get; set; } = Array.Empty<IBindingSettings>();
        public IReadOnlyCollection<IInstaller> SubInstallers { get; set; } = Array.Empty<IInstaller>();
        public IReadOnlyCollection<IInstaller> FallbackInstallers { get; set; } = Array.Empty<IInstaller>();
        public Subject<BindingInitializationError> OnInitializationErrorSubject { get; set; }
    }
}
