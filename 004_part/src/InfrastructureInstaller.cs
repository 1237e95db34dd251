using Norvatia.DI.Installers;

namespace LostFaces.Infrastructure
{
    /// <summary>
    /// Saves, profiles, the account and the cloud; isOnline is the connectivity read at start.
    /// </summary>
    public class InfrastructureInstaller : Installer
    {
        private readonly bool _isOnline;

        public InfrastructureInstaller(bool isOnline)
        {
            _isOnline = isOnline;
        }

        protected override void Install()
        {
            Bind<SaveProfileService>();
            Bind<LocalSaveService>();
            Bind<PlayerDeckRepository>();
            Bind<LocalAccountService>().To<IAccountService>();
            Bind<SaveSyncService>();
            Bind<ForceUpdateService>().FromInstance(new ForceUpdateService(_isOnline), true);
        }
    }
}
