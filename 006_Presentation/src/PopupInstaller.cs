/*
 * Registers the list and text popup views from the scene and the presenters that drive them,
 * including profile management.
 */
using Norvatia.DI.Extensions;
using Norvatia.DI.Installers;

public class PopupInstaller : Installer
{
    protected override void Install()
    {
        Bind<DisplayTextPopup>().FromScene(true);
        Bind<DisplayTextPresenter>().To<ISaveConflictResolver>();
        Bind<ListSelectPopup>().FromScene(true);
        Bind<ListSelectPresenter>();
        Bind<ProfilesPresenter>();
    }
}
