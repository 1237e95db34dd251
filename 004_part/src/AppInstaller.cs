/*
 * Binds app-level services: the BuildConfig asset loaded from resources, and the game flow
 * service.
 */
using Norvatia.DI.Extensions;
using Norvatia.DI.Installers;

namespace LostFaces.Application
{
    public class AppInstaller : Installer
    {
        protected override void Install()
        {
            Bind<BuildConfig>().FromResources("BuildConfig");
            Bind<GameFlowService>();
        }
    }
}
