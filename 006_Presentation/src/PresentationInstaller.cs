/*
 * Registers screen fading, scene flow, transitions and scene-bound views, then adds the popup
 * bindings through PopupInstaller.
 */
using Norvatia.DI.Extensions;
using Norvatia.DI.Installers;

public class PresentationInstaller : Installer
{
    protected override void Install()
    {
        Bind<ScreenFader>();
        Bind<SceneFlowService>();
        Bind<GameTransitions>();
        Bind<SplashScreenView>().FromScene(true);
        Bind<CardTooltipUiView>().FromScene(true);

        SubInstall(new PopupInstaller());
    }
}
