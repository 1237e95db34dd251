/*
 * Loads and unloads scenes additively through SceneManager and logs each finished operation.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Norvatia.Logging;
using UnityEngine.SceneManagement;

public class SceneLoader
{
    public IReadOnlyList<Scene> LoadedScenes { get; } = new LoadedSceneList();

    public async UniTask LoadSceneAsync(string sceneName, bool setAsActiveScene = false)
    {
        // A null operation from SceneManager is reported as a missing scene.
        var op = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive) ?? throw new System.Exception("Scene not found: " + sceneName);
        await op.ToUniTask();

        if (setAsActiveScene)
        {
            var scene = SceneManager.GetSceneByName(sceneName);
            // Checked because a lookup by name can return an invalid scene.
            if (scene.IsValid())
            {
                SceneManager.SetActiveScene(scene);
            }
        }

        Logger.LogInfo($"SceneLoader | Loaded scene: {sceneName}");
    }

    public async UniTask UnloadSceneAsync(string sceneName)
    {
        var op = SceneManager.UnloadSceneAsync(sceneName);
        // A null unload operation ends quietly, with no log.
        if (op == null)
        {
            return;
        }
        await op.ToUniTask();

        Logger.LogInfo($"SceneLoader | Unloaded scene: {sceneName}");
    }
}
