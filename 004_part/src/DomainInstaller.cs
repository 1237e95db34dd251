/*
 * Binds the domain types to the container; GameConfig is loaded from the resources asset named
 * GameConfig, and the rest use a plain Bind.
 */
using Norvatia.DI.Extensions;
using Norvatia.DI.Installers;

namespace LostFaces.Domain
{
    /// <summary>
    /// The game rules: catalogues, the level's state and the services that run it.
    /// </summary>
    public class DomainInstaller : Installer
    {
        protected override void Install()
        {
            Bind<GameConfig>().FromResources("GameConfig");
            // GameState and LevelState are injected into LocalSaveService, which fills them in
            // place from the active profile's saves.
            Bind<GameState>();
            Bind<CardService>();
            Bind<LevelCatalog>();
            Bind<ChapterCatalog>();
            Bind<ProgressionService>();
            Bind<LevelState>();
            Bind<LevelService>();
            Bind<CommandExecutor>();
            Bind<ScheduledCommandService>();
            Bind<CombatTickService>();
            Bind<CardAuraService>();
            Bind<BoardService>();
            Bind<SpectralMimicService>();
            Bind<CommandHistoryService>();
        }
    }
}
