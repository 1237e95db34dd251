/*
 * Non-Unity installer base: subclasses declare bindings in Install through the protected helpers,
 * and every call is forwarded to one lazily created InternalInstaller, which receives
 * InstallInternal as its install callback.
 */
using Cysharp.Threading.Tasks;

using JetBrains.Annotations;

using R3;

using Norvatia.DI.Factories;
using Norvatia.DI.Implementation.Services;
using Norvatia.DI.Pooling;

namespace Norvatia.DI.Installers
{
    public abstract class Installer : IInstaller
    {
        /// <summary>
        /// Created on first access of any member, so even Dispose or Initialized creates the inner
        /// installer if nothing else has.
        /// </summary>
        private InternalInstaller InnerInstaller => _innerInstaller ?? (_innerInstaller = new InternalInstaller(InstallInternal));
        private InternalInstaller _innerInstaller;

        public bool Initialized => InnerInstaller.Initialized;
        public IDependencyContainer DependencyContainer => InnerInstaller.DependencyContainer;
        public Observable<BindingInitializationError> OnInitializationError => InnerInstaller.OnInitializationError;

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
            // Registers an IMonoContainer with no parent transform ahead of the subclass's own
            // bindings; the true flag gives this context ownership of its lifecycle.
            Bind<IMonoContainer>().FromInstance(new MonoContainer(null), true);

            Install();
        }
    }
}
