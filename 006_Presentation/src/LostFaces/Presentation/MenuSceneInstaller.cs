/*
 * Registers the menu scene's views and presenters with the container, taking the views marked
 * FromScene from the loaded scene. A fallback installer, if one was handed in through
 * FallbackInstaller before Install runs, is added ahead of these bindings.
 */
using Norvatia.DI.Installers;
using Norvatia.DI.Extensions;

namespace LostFaces.Presentation
{
    public class MenuSceneInstaller: Installer, IFallbackInstaller
    {
        private IInstaller _fallback;
        
        public IInstaller FallbackInstaller
        {
            set => _fallback = value;
        }
        
        protected override void Install()
        {
            if (_fallback != null)
                AddFallback(_fallback);
            
            Bind<MainMenuView>().FromScene();
            Bind<MainMenuPresenter>();
            Bind<DeckSelectPresenter>();
            Bind<ChapterSelectPresenter>();
            Bind<LevelSelectPresenter>();
            Bind<PreLevelPopup>().FromScene();
            Bind<PreLevelPresenter>();
            Bind<DeckEditorPopup>().FromScene();
            Bind<DeckEditorPresenter>();
            Bind<DeckEditorTooltipPresenter>();
        }
    }
}
