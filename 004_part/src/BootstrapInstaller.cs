using Cysharp.Threading.Tasks;
using LostFaces.Application;
using LostFaces.Domain;
using LostFaces.Infrastructure;
using LostFaces.Presentation;
using Norvatia.DI;
using Norvatia.DI.Installers;
using UnityEngine;

/// <summary>
/// Root installer of bootstrapping process.
/// </summary>
public class BootstrapInstaller : MonoInstaller
{
    /// <summary>
    /// Key in <see cref="ISceneRegistry"/> for scene we start app from.
    /// </summary>
    public const string OriginatingSceneKey = "BootstrapInstaller.OriginatingScene";

    [Inject] private SceneFlowService         _sceneFlow;
    [Inject] private SplashScreenView         _splash;
    [Inject] private GameTransitions          _gameTransitions;
    [Inject] private GameConfig               _gameConfig;
    [Inject] private IAccountService          _account;
    [Inject] private SaveSyncService          _saveSync;
    [Inject] private ConnectivityProbe        _connectivity;
    [Inject] private ForceUpdateService       _forceUpdateService;
    [Inject] private LocalSaveService         _saveService;
    [Inject] private SaveProfileService       _saveProfiles;
    [Inject] private ProfilesPresenter        _profilesPresenter;

    /// <summary>
    /// Configure DI container in this method.
    /// </summary>
    protected override void Install()
    {
        UnityEngine.Application.targetFrameRate = 120;

        // Created up-front so the infrastructure installer can use its online state.
        var probe = new ConnectivityProbe();
        // The probe is bound as an existing instance so that the installers and the injected
        // fields share the one object whose online state was read here.
        Bind<ConnectivityProbe>().FromInstance(probe, false);

        SubInstall(new DomainInstaller());
        // Online state is sampled once at install time and passed by value, so a later change in
        // connectivity does not alter what this installer bound.
        SubInstall(new InfrastructureInstaller(probe.IsOnline));
        SubInstall(new AppInstaller());
        SubInstall(new PresentationInstaller());
    }

    /// <summary>
    /// Load any data here.
    /// </summary>
    protected override async UniTask OnInitializedAsync(System.Threading.CancellationToken ct)
    {
        // Must run before any transition, since scene flow needs the boot installer to build
        // scenes on.
        _sceneFlow.SetBootInstaller(this);

        _sceneFlow.RegisterSceneInstaller("Menu", () => new MenuSceneInstaller());
        _sceneFlow.RegisterSceneInstaller("Level", () => new LevelSceneInstaller());

        if (_gameConfig.ShowSplashScreen &&
            ShouldShowSplashScreen())
        {
            await _splash.RunSplashSequenceAsync();
        }

        // Force update wins over the first level: no startup while an update is required.
        if (_forceUpdateService.NeedsForceUpdate)
        {
            // Returning here leaves the splash alive and opens no scene, so the force-update flow
            // keeps the screen.
            return;
        }

        if (_connectivity.IsOnline)
        {
            await _account.SignInAsync();
            // Reconcile only after sign-in, so cloud saves are matched against the signed-in
            // account.
            await _saveSync.ReconcileAsync();
        }

        if (ShouldStartLevelDirectly() &&
            _gameConfig.FirstLevel != null)
        {
            await _gameTransitions.StartLevelAsync(_gameConfig.FirstLevel, false);
        }
        else
        {
            if (_saveProfiles.IsActive)
            {
                // The profile choice is started before the menu loads and is not awaited.
                _profilesPresenter.RunBootChoice();
            }
            await _sceneFlow.TransitionAsync("Menu");
        }

        // Destroyed only after the first scene is up, so no frame shows without the splash or a
        // scene.
        Destroy(_splash.gameObject);
    }

    /// <summary>
    /// Mobile OSes may kill the process without OnApplicationQuit: flush there too.
    /// </summary>
    void OnApplicationPause(bool paused)
    {
        if (!paused)
        {
            // Resuming needs no save; only going to background does.
            return;
        }
        // Null when pause arrives before injection has filled the fields.
        if (_saveService == null)
        {
            return;
        }
        _saveService.SaveGame();
        _saveService.SaveLevel();
        // Push to the cloud in case the process may die before the next level start.
        _saveSync?.PushToCloudAsync().Forget();
    }

    /// <summary>
    /// Flushes the saves when the application quits.
    /// </summary>
    void OnApplicationQuit()
    {
        if (_saveService == null)
        {
            return;
        }
        _saveService.SaveGame();
        _saveService.SaveLevel();
    }

    private static bool ShouldShowSplashScreen()
    {
        return true;
    }

    private static bool ShouldStartLevelDirectly()
    {
        return false;
    }
}
