// Stand-in for the Unity half of R3 (R3.Unity): AddTo(Component) that disposes on destroy, the R3.Triggers namespace,
// and the frame and time providers that StandIn.Engine ticks (behind Observable.EveryUpdate and ThrottleFirst).
using System;
using System.Collections.Generic;
using System.Threading;
using StandIn;
using UnityEngine;

namespace R3
{
    public static class MonoBehaviourExtensions
    {
        public static T AddTo<T>(this T disposable, Component value) where T : IDisposable
        {
            if (!value) { disposable.Dispose(); return disposable; }
            if (value is MonoBehaviour mb) mb.destroyCancellationToken.Register(disposable.Dispose);
            else value.gameObject._onDestroyed += disposable.Dispose;
            return disposable;
        }
    }

    internal sealed class StandInFrameProvider : FrameProvider
    {
        private readonly List<IFrameRunnerWorkItem> _items = new();
        public override long GetFrameCount() => Time.frameCount;
        public override void Register(IFrameRunnerWorkItem callback) => _items.Add(callback);
        internal void Run()
        {
            foreach (var item in _items.ToArray())
            {
                bool more;
                try { more = item.MoveNext(Time.frameCount); } catch (Exception e) { Debug.LogException(e); more = false; }
                if (!more) _items.Remove(item);
            }
        }
    }

    // Unscaled simulated time, as R3.Unity's default (UpdateIgnoreTimeScale) provider.
    internal sealed class StandInTimeProvider : TimeProvider
    {
        private static readonly DateTimeOffset Epoch = new(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);
        private readonly List<Timer> _timers = new();
        public override long TimestampFrequency => 10_000_000;
        public override long GetTimestamp() => (long)(Engine.Clock(true) * TimestampFrequency);
        /// <summary>
        /// Wall-clock time is a fixed start plus unscaled simulated seconds, so it does not follow
        /// the system clock as TimeProvider.System does.
        /// </summary>
        public override DateTimeOffset GetUtcNow() => Epoch + TimeSpan.FromSeconds(Engine.Clock(true));
        public override ITimer CreateTimer(TimerCallback callback, object state, TimeSpan dueTime, TimeSpan period)
        {
            var t = new Timer(this, callback, state);
            _timers.Add(t);
            t.Change(dueTime, period);
            return t;
        }
        internal void Run() { foreach (var t in _timers.ToArray()) t.Fire(); }

        private sealed class Timer : ITimer
        {
            private readonly StandInTimeProvider _owner;
            private readonly TimerCallback _callback;
            private readonly object _state;
            private double _next = double.NaN, _period;
            public Timer(StandInTimeProvider owner, TimerCallback callback, object state) { _owner = owner; _callback = callback; _state = state; }
            public bool Change(TimeSpan dueTime, TimeSpan period)
            {
                _next = dueTime == Timeout.InfiniteTimeSpan ? double.NaN : Engine.Clock(true) + dueTime.TotalSeconds;
                _period = period == Timeout.InfiniteTimeSpan || period <= TimeSpan.Zero ? 0 : period.TotalSeconds;
                return true;
            }
            internal void Fire()
            {
                // Timers fire only when Engine.Frame runs them, never on a thread-pool thread as
                // with TimeProvider.System. A short period catches up within one frame: 5 ms at 60
                // fps fires 3 or 4 times per frame, capped at 100.
                for (int i = 0; i < 100 && !double.IsNaN(_next) && Engine.Clock(true) >= _next - 1e-6; i++)
                {
                    if (_period > 0) _next += _period; else _next = double.NaN;
                    try { _callback(_state); } catch (Exception e) { Debug.LogException(e); }
                }
            }
            public void Dispose() { _next = double.NaN; _owner._timers.Remove(this); }
            public System.Threading.Tasks.ValueTask DisposeAsync() { Dispose(); return default; }
        }
    }
}

namespace R3.Triggers
{
    // Only imported by the game; the namespace needs a type to exist.
    internal static class NamespaceHolder { }
}
