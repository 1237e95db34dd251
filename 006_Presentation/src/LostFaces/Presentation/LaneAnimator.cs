using System;
using System.Collections.Generic;
using DG.Tweening;

namespace LostFaces.Presentation
{
  // Serializes a type's animations. Each lane is a domain object being
  // animated (a card, a storm banner, the hand presenter) — never a shared
  // lane for a whole group, which would let one fast object's animations
  // delay a neighbour's.
  //
  // Dispatch chains an action to run after the lane's current animations,
  // each held for its duration. A zero duration means the action finishes
  // immediately and the next one runs right away.
  public sealed class LaneAnimator
  {
    // Shared by every presenter that begins or closes a placing animation:
    // hand-origin placing animations chain here, so each one finishes
    // before the next begins.
    public static readonly object HandLane = new object();

    private sealed class Lane
    {
      public Tween Timer;
      public bool Active;
      public readonly Queue<(Action, float)> Pending = new Queue<(Action, float)>();
    }

    private readonly Dictionary<object, Lane> _lanes = new Dictionary<object, Lane>();

    private bool _paused;

    /// <summary>
    /// A lane stays in the map only while it has queued or running work, so this is true until
    /// every lane has drained.
    /// </summary>
    public bool IsBusy => _lanes.Count > 0;

    public void Dispatch(object laneKey, Action action, float duration = 0f)
    {
      // With no lane key, the action runs at once and its duration is ignored.
      if (laneKey == null)
      {
        action?.Invoke();
        return;
      }

      if (!_lanes.TryGetValue(laneKey, out Lane lane))
        _lanes[laneKey] = lane = new Lane();
      lane.Pending.Enqueue((action, duration));
      // Only an idle lane starts here; a running lane picks up the new entry when its current
      // delay ends.
      if (!lane.Active)
        Advance(laneKey, lane);
    }

    private void Advance(object laneKey, Lane lane)
    {
      // While paused, entries stay queued and the lane goes idle; ResumeAll restarts it.
      if (_paused)
      {
        lane.Active = false;
        return;
      }

      // An empty lane is removed, so a later Dispatch on the same key builds a fresh one.
      if (lane.Pending.Count == 0)
      {
        lane.Active = false;
        _lanes.Remove(laneKey);
        return;
      }

      lane.Active = true;
      (Action action, float duration) = lane.Pending.Dequeue();
      action?.Invoke();

      // Durations up to 0.01 seconds count as instant and do not wait a frame. A run of instant
      // entries recurses once per entry.
      if (duration <= 0.01f)
      {
        Advance(laneKey, lane);
        return;
      }

      // The delay runs after the action has been invoked, so the action's own animation gets its
      // full duration before the next entry starts.
      lane.Timer = DOVirtual.DelayedCall(duration, () =>
      {
        lane.Timer = null;
        Advance(laneKey, lane);
      });
    }

    public void PauseAll()
    {
      _paused = true;
      foreach (Lane lane in _lanes.Values)
        lane.Timer?.Pause();
    }

    public void ResumeAll()
    {
      if (!_paused) return;

      _paused = false;
      // The keys are copied first because Advance can remove lanes while the loop runs.
      foreach (object key in new List<object>(_lanes.Keys))
      {
        if (!_lanes.TryGetValue(key, out Lane lane)) continue;

        // A lane paused mid-delay resumes its timer. A lane stopped by the pause between entries
        // is advanced directly, which also drops it when nothing is left queued.
        if (lane.Timer != null)
        {
          lane.Timer.Play();
        }
        else if (!lane.Active)
        {
          Advance(key, lane);
        }
      }
    }

    /// <summary>
    /// Pending actions are dropped without running, and the pause flag is cleared.
    /// </summary>
    public void Clear()
    {
      foreach (Lane lane in _lanes.Values)
        lane.Timer?.Kill();
      _lanes.Clear();
      _paused = false;
    }
  }
}
