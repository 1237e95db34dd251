using System.Collections.Generic;
using Norvatia.DI;

/// <summary>
/// Centralized holder for delayed command execution. A card that wants to
/// detonate later constructs the inner command and schedules it with a flight
/// time; on landing, the entry is handed to the caller's land callback, which
/// routes the command through the executor.
/// This service only queues and releases; it does not interpret commands.
/// </summary>
public sealed class ScheduledCommandService {
    public sealed class Entry {
        public IGameCommand Command;
        public CardInstance Target;
        /// <summary>Seconds of flight remaining.</summary>
        public float Remaining;
        /// <summary>Initial flight time — view uses it to compute progress.</summary>
        public float Total;

        /// <summary>
        /// Zero or negative Total reads as fully landed (1), so a zero-delay entry never divides by
        /// zero. Example: Total 2, Remaining 0.5 gives 0.75.
        /// </summary>
        public float Progress01 => Total > 0f ? 1f - Remaining / Total : 1f;
    }

    [Inject]
    private GameConfig _config;

    private readonly List<Entry> _entries = new List<Entry>();
    /// <summary>
    /// Reused scratch list so Tick can collect due entries without removing from _entries while
    /// iterating it.
    /// </summary>
    private readonly List<Entry> _due = new List<Entry>();

    /// <summary>Burst-index counter — reset every frame in Tick so stagger
    /// only applies within a single frame's emit batch.</summary>
    private int _burstIndex;

    private readonly R3.Subject<Entry> _onScheduled = new R3.Subject<Entry>();
    private readonly R3.Subject<Entry> _onLanded = new R3.Subject<Entry>();
    private readonly R3.Subject<Entry> _onCancelled = new R3.Subject<Entry>();

    /// <summary>Fires once per newly scheduled entry.</summary>
    public R3.Observable<Entry> OnScheduled => _onScheduled;

    /// <summary>Fires once per entry when it lands and its execution is dispatched.</summary>
    public R3.Observable<Entry> OnLanded => _onLanded;

    /// <summary>Fires once per entry that is abandoned without landing (target died in flight, or <see cref="Clear"/> wiped pending entries).</summary>
    public R3.Observable<Entry> OnCancelled => _onCancelled;

    public void Schedule(IGameCommand command, float delaySeconds, CardInstance target = null) {
        // Per-entry stagger: each entry within the current frame's burst gets
        // extra flight time proportional to its burst index. Projectile 0
        // lands at base time, projectile 1 one stagger later, projectile 2
        // two staggers later, etc. Produces a sequential thud on the target.
        float staggered = delaySeconds + _burstIndex * _config.MultiProjectileStaggerSeconds;
        _burstIndex++;
        var entry = new Entry { Command = command, Target = target, Remaining = staggered, Total = staggered };
        _entries.Add(entry);
        _onScheduled.OnNext(entry);
    }

    /// <summary>
    /// Advances all delays. Entries whose target died in-flight are dropped
    /// and reported as cancelled; landed entries are handed to <paramref name="land"/>.
    /// </summary>
    public void Tick(float deltaTime, System.Action<Entry> land) {
        // Reset before the empty check so the next frame's burst always starts at index zero.
        _burstIndex = 0;
        if (_entries.Count == 0) {
            return;
        }
        _due.Clear();
        foreach (Entry entry in _entries) {
            // Clamped at zero so Progress01 never exceeds 1 on an overshooting frame.
            entry.Remaining = System.Math.Max(0f, entry.Remaining - deltaTime);
            if (entry.Remaining <= 0f) {
                _due.Add(entry);
            }
        }
        foreach (Entry entry in _due) {
            // Remove guards against an entry already taken out by a callback earlier in this loop,
            // so it never lands or cancels twice.
            if (_entries.Remove(entry)) {
                // A null target never cancels; such entries always land.
                if (entry.Target != null && entry.Target.IsDead) {
                    _onCancelled.OnNext(entry);
                } else {
                    // Landed fires before land runs, so observers see the entry before its command
                    // executes.
                    _onLanded.OnNext(entry);
                    land(entry);
                }
            }
        }
    }

    /// <summary>Drops all pending entries — level teardown.</summary>
    public void Clear() {
        _burstIndex = 0;
        if (_entries.Count == 0) {
            return;
        }
        // Snapshot before clearing so cancel consumers still see the entries.
        var snapshot = new List<Entry>(_entries);
        // Cleared before notifying, so a cancel consumer that schedules anew is not wiped by this
        // call.
        _entries.Clear();
        foreach (Entry entry in snapshot) {
            _onCancelled.OnNext(entry);
        }
    }
}
