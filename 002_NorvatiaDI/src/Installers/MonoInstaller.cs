/*
 * Unity component counterpart of Installer: it forwards to a lazily created InternalInstaller and
 * binds an IMonoContainer for its own transform before the subclass's Install. When the serialized
 * flag is set, Start initializes the installer, injects this component from the resulting
 * container, then calls OnInitializedAsync; OnDestroy cancels that last step and disposes the
 * installer.
 */
using System;
using System.Threading;

using Cysharp.Threading.Tasks;

using JetBrains.Annotations;

using R3;

using Norvatia.DI.Exceptions;
using Norvatia.DI.Extensions;
using Norvatia.DI.Factories;
using Norvatia.DI.Implementation.Services;
using Norvatia.DI.Pooling;
using Norvatia.Logging;

using UnityEngine;

namespace Norvatia.DI.Installers
{
    /// <summary>
    /// A negative execution order makes Unity run this component's Start before scripts with the
    /// default order of zero.
    /// </summary>
    [DefaultExecutionOrder(-500)]
    public abstract class MonoInstaller : MonoBehaviour, IInstaller
    {
        [SerializeField] private bool _initializeOnStart;
        private InternalInstaller InnerInstaller => _innerInstaller ?? (_innerInstaller = new InternalInstaller(InstallInternal));
        private InternalInstaller _innerInstaller;
        private CancellationTokenSource _cts;

        public bool Initialized => InnerInstaller.Initialized;
        public IDependencyContainer DependencyContainer => InnerInstaller.DependencyContainer;
        public Observable<BindingInitializationError> OnInitializationError => InnerInstaller.OnInitializationError;

        /// <summary>
        /// async void, so exceptions must be handled here; cancellation is swallowed silently and
        /// any other failure goes to OnInitializationFailed.
        /// </summary>
        protected async void Start()
        {
            if (!_initializeOnStart)
            {
                return;
            }

            _cts = new CancellationTokenSource();
            // Taken now, since OnDestroy disposes the source and its Token can no longer be read.
            CancellationToken ct = _cts.Token;

            try
            {
                // The order matters: the container must be initialized before it can inject this
                // component's [Inject] members, and OnInitializedAsync then sees a fully injected
                // installer.
                await InitializeAsync();

                await DependencyContainer.InjectAsync(this);

                // Only this step receives the token, so destroying the object cancels it but not
                // InitializeAsync or InjectAsync.
                await OnInitializedAsync(ct);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                OnInitializationFailed(ex);
            }
        }

        protected void OnDestroy()
        {
            // Cancel runs before Dispose so a pending OnInitializedAsync sees cancellation; both
            // are skipped when Start never created the source.
            _cts?.Cancel();
            _cts?.Dispose();

            InnerInstaller.Dispose();
        }

        protected virtual UniTask OnInitializedAsync(CancellationToken ct) => UniTask.CompletedTask;

        protected virtual void OnInitializationFailed(Exception ex)
        {
            Logger.LogError($"{GetType().Name} initialization failed: {ex}");
        }

        public void Dispose()
        {
            InnerInstaller.Dispose();
        }

        public InstallSettings GetInstallSettings() => InnerInstaller.GetInstallSettings();
        public UniTask InitializeAsync() => InnerInstaller.InitializeAsync();

        protected BindingBuilder<T> Bind<[MeansImplicitUse] T>() where T : class
            => InnerInstaller.Bind<T>();

        protected void BindFactory<[MeansImplicitUse] T>() where T : class
            => InnerInstaller.BindFactory<T>();

        protected void BindFactoryAndPool<[MeansImplicitUse] T>() where T : class
            => InnerInstaller.BindFactoryAndPool<T>();

        protected void SubInstall(IInstaller subInstaller)
            => InnerInstaller.SubInstall(subInstaller);

        protected void AddFallback(IInstaller fallbackInstaller)
            => InnerInstaller.AddFallback(fallbackInstaller);

        protected abstract void Install();

        private void InstallInternal()
        {
            // Unlike Installer, passes this component's transform to the container.
            Bind<IMonoContainer>().FromInstance(new MonoContainer(transform), true);

            Install();
        }
    }
}
