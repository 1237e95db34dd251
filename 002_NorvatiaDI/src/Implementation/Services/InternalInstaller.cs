/*
 * Collects an installer's bindings, sub installers and fallbacks through a callback, then builds
 * its dependency container. GetInstallSettings runs the callback with a flag set, so Bind,
 * SubInstall and AddFallback only record while it runs, and the result is cached. InitializeAsync
 * then waits for every fallback installer to finish and creates the container, after which
 * DependencyContainer can be read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using R3;
using Norvatia.DI.Factories;
using Norvatia.DI.Installers;
using Norvatia.DI.Pooling;
using Norvatia.Logging;

namespace Norvatia.DI.Implementation.Services
{
    internal class InternalInstaller : IInstaller
    {
        private readonly List<IBindingSettings> _bindings = new();
        private readonly List<IInstaller> _fallbackInstallers = new();
        private readonly List<IInstaller> _subInstallers = new();
        /// <summary>
        /// Handed to the container factory inside the settings; OnInitializationError exposes the
        /// same subject as an observable.
        /// </summary>
        private readonly Subject<BindingInitializationError> _onInitializationError = new();
        private readonly Action _collectInstallSettings;

        private InstallSettings _installSettings;
        private bool _collectingInstallSettings;
        private bool _initializing;
        private DependencyContainer _dependencyContainer;
        private bool _disposed;

        public bool Initialized { get; private set; }

        public IDependencyContainer DependencyContainer => _dependencyContainer ?? throw new Exception("Trying to access DependencyContainer before initialization");
        public Observable<BindingInitializationError> OnInitializationError => _onInitializationError;

        public InternalInstaller(Action collectInstallSettings)
        {
            _collectInstallSettings = collectInstallSettings;
        }

        public void Dispose()
        {
            // Repeated calls do nothing. If initialization never finished, there is no container
            // to dispose.
            if (_disposed)
            {
                return;
            }

            _dependencyContainer?.Dispose();
            _disposed = true;
        }

        public InstallSettings GetInstallSettings()
        {
            // Later calls return the cached settings without running the callback again.
            if (_installSettings != null)
            {
                return _installSettings;
            }

            _collectingInstallSettings = true;
            _collectInstallSettings();
            // The settings hold the same list instances that Bind, SubInstall and AddFallback
            // fill.
            _installSettings = new InstallSettings
            {
                Bindings = _bindings,
                SubInstallers = _subInstallers,
                FallbackInstallers = _fallbackInstallers,
                OnInitializationErrorSubject = _onInitializationError
            };
            _collectingInstallSettings = false;

            return _installSettings;
        }

        public IEnumerable<IBindingSettings> GetBindings()
        {
            return _bindings;
        }

        public async UniTask InitializeAsync()
        {
            // Also rejects calls made from inside the collect callback, which would recurse into
            // it, and calls made while an earlier one is still building the container.
            if (Initialized || _collectingInstallSettings || _initializing)
            {
                Logger.LogError("Double installer initialization, skipping");
                return;
            }

            _initializing = true;

            InstallSettings installSettings = GetInstallSettings();

            // Polls until every fallback installer reports Initialized; with no fallbacks the
            // condition already holds.
            await UniTask.WaitUntil(() => _fallbackInstallers.All(
                fallbackInstaller => fallbackInstaller.Initialized));

            DependencyContainer container = await new DependencyContainerFactory()
                .CreateAsync(installSettings);
            _dependencyContainer = container;
            // Initialized is set only after the container exists, so installers waiting on this
            // one as a fallback see a ready container.
            Initialized = true;
        }

        public BindingBuilder<T> Bind<[MeansImplicitUse] T>() where T : class
        {
            if (!_collectingInstallSettings)
            {
                Logger.LogError("Do not bind outside of the install method. Skipping.");
                // This builder is not recorded, so nothing configured on it reaches the settings.
                return new BindingBuilder<T>();
            }

            BindingBuilder<T> builder = new();
            _bindings.Add(builder);
            return builder;
        }

        public void BindFactory<T>() where T : class
        {
            // The factory is bound only as IFactory<T> and not as its own type. Outside the
            // collect callback, this logs through Bind and configures a builder that is not
            // recorded.
            Bind<InjectingFactory<T>>().NotToSelf().To<IFactory<T>>();
        }

        public void BindFactoryAndPool<T>() where T : class
        {
            Bind<InjectingFactory<T>>().NotToSelf().To<IFactory<T>>();
            Bind<InjectingPool<T>>().NotToSelf().To<IPool<T>>();
        }

        public void SubInstall(IInstaller subInstaller)
        {
            if (!_collectingInstallSettings)
            {
                Logger.LogError("Do not add sub installers outside of the install method. Skipping.");
                return;
            }

            // Null is rejected only while collecting; outside the callback, the call logs and
            // returns before this check.
            if (subInstaller == null)
            {
                throw new ArgumentNullException(nameof(subInstaller));
            }

            _subInstallers.Add(subInstaller);
        }

        public void AddFallback(IInstaller fallbackInstaller)
        {
            if (!_collectingInstallSettings)
            {
                Logger.LogError("Do not add fallback installers outside of the install method. Skipping.");
                return;
            }

            if (fallbackInstaller == null)
            {
                throw new ArgumentNullException(nameof(fallbackInstaller));
            }

            _fallbackInstallers.Add(fallbackInstaller);
        }
    }
}
