// Stand-in for UnityEngine.SceneManagement: additive scenes whose root objects are made by the build action that the
// host gives StandIn.Engine.DefineScene. A load or unload completes on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        internal string Name;
        internal bool Loaded;
    }

    public struct Scene
    {
        internal readonly SceneData _data;
        internal Scene(SceneData data) { _data = data; }
        public string name => _data?.Name;
        public bool IsValid() => _data is { Loaded: true };
        public GameObject[] GetRootGameObjects()
        {
            var d = _data;
            return World.Objects.Where(g => !g._destroyed && g._transform._parent is null && g._scene == d).ToArray();
        }
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> Definitions = new();
        internal static List<SceneData> Scenes = new();
        internal static SceneData Active, Loading;
        internal static SceneData DontDestroy = new() { Name = "DontDestroyOnLoad", Loaded = true };
        private static List<(int frame, Action run)> _pending = new();

        internal static SceneData SceneForNewObjects => Loading ?? Active;

        internal static void Reset()
        {
            Definitions.Clear();
            Scenes = new();
            Active = Loading = null;
            DontDestroy = new() { Name = "DontDestroyOnLoad", Loaded = true };
            _pending = new();
        }

        internal static void Tick()
        {
            var due = _pending.Where(p => p.frame <= Time.frameCount).ToArray();
            foreach (var p in due) { _pending.Remove(p); p.run(); }
        }

        public static int sceneCount => Scenes.Count;
        public static Scene GetSceneAt(int index) => new(Scenes[index]);
        public static Scene GetSceneByName(string name) => new(Scenes.FirstOrDefault(s => s.Name == name));
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid()) return false;
            Active = scene._data;
            return true;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!Definitions.TryGetValue(sceneName, out var build))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been defined (StandIn.Engine.DefineScene).");
                return null;
            }
            var op = new AsyncOperation();
            _pending.Add((Time.frameCount + 1, () =>
            {
                if (mode == LoadSceneMode.Single) foreach (var s in Scenes.ToArray()) Unload(s);
                var data = new SceneData { Name = sceneName, Loaded = true };
                Scenes.Add(data);
                Active ??= data;
                var before = Loading;
                Loading = data;
                World.Suppress++;
                try { build(); }
                catch (Exception e) { Debug.LogException(e); }
                finally { World.Suppress--; }
                try { foreach (var root in new Scene(data).GetRootGameObjects()) World.Refresh(root); }
                finally { Loading = before; }
                op.Complete();
            }));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var data = Scenes.FirstOrDefault(s => s.Name == sceneName);
            if (data == null) return null;
            var op = new AsyncOperation();
            // Unloading the only loaded scene is allowed here and leaves no active scene, unlike
            // Unity, which refuses to unload the last loaded scene.
            _pending.Add((Time.frameCount + 1, () => { Unload(data); op.Complete(); }));
            return op;
        }

        private static void Unload(SceneData data)
        {
            if (!Scenes.Remove(data)) return;
            foreach (var root in new Scene(data).GetRootGameObjects()) World.DestroyNow(root);
            data.Loaded = false;
            if (Active == data) Active = Scenes.FirstOrDefault();
        }
    }
}
