using System;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// One global FIFO timeline: each action runs in order and holds the queue for its duration; Wait
/// inserts a pure delay.
/// </summary>
public sealed class AnimationQueueService : IDisposable
{
    private readonly Queue<(Action action, float duration)> _pending = new();
    private Tween _timer;
    private bool _running;

    public void Append(Action action, float duration)
    {
        _pending.Enqueue((action, duration));
        if (!_running) Next();
    }

    public void Wait(float seconds) => Append(null, seconds);

    private void Next()
    {
        _running = true;
        while (_pending.Count > 0)
        {
            (Action action, float duration) = _pending.Dequeue();
            action?.Invoke();
            if (duration <= 0f) continue;
            _timer = DOVirtual.DelayedCall(duration, Next);
            return;
        }
        _running = false;
    }

    public void Dispose()
    {
        _pending.Clear();
        _timer?.Kill();
    }
}
