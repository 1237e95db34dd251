/*
 * Registers the level scene's bindings with the DI container. These include configs loaded from
 * Resources, plain services and presenters, and MonoBehaviours found in the scene through
 * FromScene. Scene types such as LevelPresenter and LevelIntroPresenter are injected from here,
 * and both react to the same level-start event.
 */
using Norvatia.DI.Extensions;
using Norvatia.DI.Installers;

public class LevelSceneInstaller : Installer, IFallbackInstaller
{
	private IInstaller _fallback;
	public IInstaller FallbackInstaller { set => _fallback = value; }

	protected override void Install()
	{
		// _fallback is read only here, so the FallbackInstaller setter has to run before Install
		// for the fallback to be added.
		if (_fallback != null) AddFallback(_fallback);

		// Scene-local config.
		Bind<IndicatorIconConfig>().FromResources("Indicator Icon Config", useDiLifecycle: true);
		Bind<CardAnimationsConfig>().FromResources("Animations Config/Card", useDiLifecycle: true);

		// Local services + presenters.
		Bind<AnimationQueueService>();
		Bind<UiEventHandlingService>();
		Bind<HandCostSyncPresenter>();
		Bind<HandSpawnPresenter>();
		Bind<LaneAnimator>();
		Bind<PhaseTransitionAnimationService>();
		Bind<CardDragController>();
		Bind<LevelCardDragMode>();
		Bind<NoDragMode>();
		Bind<ScreenShakeService>();

		// Scene-local MonoBehaviours.
		Bind<CardInputService>().FromScene();
		Bind<CardTooltipView>().FromScene();
		Bind<CardViewsService>().FromScene();
		Bind<CardFanService>();
		Bind<HexBoardView>().FromScene();
		Bind<HandView>().FromScene();
		Bind<CombatVfxView>().FromScene();
		Bind<LevelHudView>().FromScene();
		Bind<LevelDecorView>().FromScene();
		Bind<EnemyEffectIndicatorSpawner>().FromScene();
		Bind<CorruptionMeterView>().FromScene();
		Bind<WinConditionView>().FromScene();
		Bind<ManaCounterView>().FromScene();
		Bind<CombatClockService>();
		Bind<CardRendersRoot>().FromScene();

		Bind<LevelPresenter>();
		Bind<LevelHudPresenter>();
		Bind<WinConditionPresenter>();
		Bind<SealFlamesPresenter>();
		// The intro presenter depends on LevelPresenter having built the board and hidden its
		// halves, which both happen on the same level-start event.
		Bind<LevelIntroPresenter>();
		Bind<CardTooltipPresenter>();

		Bind<OverlayView>().FromScene();
		Bind<DeckOverlayView>().FromScene();
		Bind<LevelSettingsPopup>().FromScene();
		Bind<LevelSettingsPresenter>();

		Bind<DiscoverPopupView>().FromScene();
		Bind<DiscoverPresenter>();

		Bind<MulliganPopupView>().FromScene();
		Bind<MulliganPresenter>();

		Bind<CheatsConsoleView>();
		Bind<FpsCounterView>();

		Bind<TutorialBubbleSpawner>().FromScene();
		Bind<TutorialStage>().To<ITutorialStage>();
		Bind<TutorialDirector>();
	}
}
