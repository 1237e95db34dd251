// Stand-in for the Unity player itself: StandIn.Engine is the driver that hosts and tests use (see DEVELOPERS.md).
// One thread, one frame loop, simulated time.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Cysharp.Threading.Tasks;
using R3;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace StandIn
{
    public static class Engine
    {
        private static double _scaled, _unscaled;
        private static int _resets;
        private static string _ownPath;
        private static StandInFrameProvider _frames = new();
        private static StandInTimeProvider _clock = new();
        internal static FrameContext Context = new();
        internal static int MainThreadId;

        public static float FrameTime { get; set; } = 1f / 60f;
        public static string ResourcesPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static NetworkReachability InternetReachability { get; set; }
        public static string PersistentDataPath { get; set; } // a fresh folder under the temp dir at each Reset

        public static event Action BeforeFrame;
        public static event Action<float, float> TweenPhase;
        public static event Action OnReset;

        internal static double Clock(bool unscaled) => unscaled ? _unscaled : _scaled;

        public static void Reset()
        {
            World.Reset();
            SceneManager.Reset();
            PlayerLoop.Reset();
            Resources.Cache.Clear();
            _scaled = _unscaled = 0;
            Time.deltaTime = Time.unscaledDeltaTime = Time.time = Time.unscaledTime = 0;
            Time.frameCount = 0;
            Time.timeScale = 1;
            Gui.Press = Gui.Type = null;
            // Unity seeds its generator differently at each launch, but here every Reset restarts
            // the same sequence, so shakes and other random draws repeat from run to run.
            UnityEngine.Random.InitState(1);
            // Unity reports the device's real network state, whereas here it is NotReachable after
            // each Reset until a host or test sets it.
            InternetReachability = NetworkReachability.NotReachable;
            if (_ownPath != null && Directory.Exists(_ownPath)) Directory.Delete(_ownPath, true);
            PersistentDataPath = _ownPath = Path.Combine(Path.GetTempPath(), $"standin-{Environment.ProcessId}-{++_resets}");
            Directory.CreateDirectory(PersistentDataPath);
            Context = new FrameContext();
            MainThreadId = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(Context);
            ObservableSystem.DefaultFrameProvider = _frames = new StandInFrameProvider();
            ObservableSystem.DefaultTimeProvider = _clock = new StandInTimeProvider();
            ObservableSystem.RegisterUnhandledExceptionHandler(e => Debug.LogException(e));
            OnReset?.Invoke();
        }

        public static void Frame()
        {
            Hook(() => BeforeFrame?.Invoke());
            float dt = FrameTime * Time.timeScale;
            _scaled += dt; _unscaled += FrameTime;
            Time.deltaTime = dt; Time.unscaledDeltaTime = FrameTime;
            Time.time = (float)_scaled; Time.unscaledTime = (float)_unscaled;
            Time.frameCount++;
            Context.Drain();
            SceneManager.Tick();
            PlayerLoop.Run(PlayerLoop.Update);
            World.RunStarts();
            World.RunUpdate("Update");
            _frames.Run();
            _clock.Run();
            Hook(() => TweenPhase?.Invoke(dt, FrameTime));
            World.RunUpdate("LateUpdate");
            Gui.Drawn.Clear(); Event.current = new Event { type = EventType.Repaint }; World.RunUpdate("OnGUI"); Gui.Press = null;
            PlayerLoop.Run(PlayerLoop.EndOfFrame);
            World.ProcessDestroys();
        }

        private static void Hook(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        public static void Run(float seconds)
        {
            double end = _unscaled + seconds - 1e-6;
            while (_unscaled < end) Frame();
        }

        public static bool RunUntil(Func<bool> done, float maxSeconds = 60)
        {
            double end = _unscaled + maxSeconds;
            while (!done())
            {
                if (_unscaled >= end) return false;
                Frame();
            }
            return true;
        }

        public static void Wait(UniTask task)
        {
            var aw = task.GetAwaiter();
            if (!RunUntil(() => aw.IsCompleted)) throw new TimeoutException("The task did not end within 60 simulated seconds.");
            aw.GetResult();
        }

        public static T Wait<T>(UniTask<T> task)
        {
            var aw = task.GetAwaiter();
            if (!RunUntil(() => aw.IsCompleted)) throw new TimeoutException("The task did not end within 60 simulated seconds.");
            return aw.GetResult();
        }

        // `with` adds more components to the same object first (e.g. the Popup beside a PopupExtension), filled alike.
        public static T Create<T>(string name = null, params Type[] with) where T : Component
        {
            World.Suppress++;
            T c;
            try
            {
                var go = new GameObject(name ?? typeof(T).Name, typeof(RectTransform));
                foreach (var t in with) Placeholders.Fill(go.AddComponent(t), go, 0, new List<Type>());
                c = typeof(T) == typeof(RectTransform) || typeof(T) == typeof(Transform) ? (T)(Component)go.transform : go.AddComponent<T>();
                Placeholders.Fill(c, go, 0, new List<Type>());
            }
            finally { World.Suppress--; }
            World.Refresh(c.gameObject);
            return c;
        }

        public static void DefineScene(string name, Action build) => SceneManager.Definitions[name] = build;

        // OnApplicationPause as the player sends it when the app goes to or comes back from the background.
        public static void Pause(bool paused)
        {
            foreach (var mb in World.Behaviours.ToArray()) if (mb._awoken && !mb._destroyed) Messages.Send(mb, "OnApplicationPause", paused);
        }
    }

    // Runs what is posted to it once a frame; what is posted while it runs waits for the next frame, as in Unity.
    internal sealed class FrameContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback d, object state)> _queue = new();
        public override void Post(SendOrPostCallback d, object state) => _queue.Enqueue((d, state));
        /// <summary>
        /// Runs the callback at once on whichever thread calls it. Unity's context does that only
        /// on the main thread; from other threads it queues the callback for the next frame and
        /// waits.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state) => d(state);
        public override SynchronizationContext CreateCopy() => this;
        internal void Drain()
        {
            for (int n = _queue.Count; n > 0 && _queue.TryDequeue(out var item); n--)
            {
                try { item.d(item.state); } catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
