/*
 * Switches between additively loaded scenes and creates an installer for each scene that has a
 * registered factory. TransitionAsync fades to black, unloads every scene that has an active
 * installer (disposing that installer first), then loads the target as the active scene and runs
 * its installer. Scenes without a factory are not tracked, so TransitionAsync does not unload
 * them.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Norvatia.DI;
using Norvatia.DI.Installers;
using UnityEngine.SceneManagement;

/// <summary>
/// Live view of SceneManager's loaded scenes; Count and the indexer query it on every access, so
/// the list follows scenes as they load and unload.
/// </summary>
public class LoadedSceneList : IReadOnlyList<Scene>
{
    public Scene this[int index] => SceneManager.GetSceneAt(index);
    public int Count => SceneManager.sceneCount;
    public IEnumerator<Scene> GetEnumerator()
    {
        for (var i = 0; i < Count; i++)
        {
            yield return this[i];
        }
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}

public class SceneFlowService
{
    [Inject] private ScreenFader _screenFader;

    private readonly SceneLoader _sceneLoader = new();
    public IReadOnlyList<Scene> LoadedScenes => _sceneLoader.LoadedScenes;

    private readonly Dictionary<string, System.Func<Installer>> _installerFactories = new();
    private readonly Dictionary<string, Installer> _activeInstallers = new();

    private IInstaller _bootInstaller;

    public void SetBootInstaller(IInstaller bootInstaller)
    {
        _bootInstaller = bootInstaller;
    }

    public void RegisterSceneInstaller(string sceneName, System.Func<Installer> factory)
    {
        _installerFactories[sceneName] = factory;
    }

    public async UniTask LoadAsync(string sceneName)
    {
        await _sceneLoader.LoadSceneAsync(sceneName, true);
        await InitializeSceneInstallerAsync(sceneName);
    }

    public async UniTask UnloadAsync(string sceneName)
    {
        // The installer is disposed before its scene unloads; a name with no installer is simply
        // unloaded.
        if (_activeInstallers.Remove(sceneName, out var installer))
        {
            installer.Dispose();
        }
        await _sceneLoader.UnloadSceneAsync(sceneName);
    }

    public async UniTask TransitionAsync(string toScene)
    {
        await _screenFader.FadeToBlackAsync();
        // The keys are copied first because UnloadAsync removes entries from the dictionary during
        // the loop, which would break direct enumeration.
        foreach (var sceneName in System.Linq.Enumerable.ToArray(_activeInstallers.Keys))
        {
            await UnloadAsync(sceneName);
        }
        await LoadAsync(toScene);
    }

    private async UniTask InitializeSceneInstallerAsync(string sceneName)
    {
        if (!_installerFactories.TryGetValue(sceneName, out var factory))
        {
            return;
        }

        var installer = factory();
        // The boot installer is passed only to installers that implement IFallbackInstaller, and
        // only after SetBootInstaller has been called.
        if (installer is IFallbackInstaller fallback && _bootInstaller != null)
        {
            fallback.FallbackInstaller = _bootInstaller;
        }

        await installer.InitializeAsync();
        // The installer is recorded only after InitializeAsync completes, so one that throws is
        // neither tracked nor disposed later.
        _activeInstallers[sceneName] = installer;
    }
}
