/*
 * Collects actions with durations in the order added, exposing them read-only beside a settable
 * pause value.
 */
using System;
using System.Collections.Generic;

public class AnimationBuffer
{
    private readonly List<AnimationItem> _entries = new();
    /// <summary>
    /// Returns the live list, so later Add calls show through this view.
    /// </summary>
    public IReadOnlyList<AnimationItem> Entries => _entries;
    public bool HasContent => _entries.Count > 0;

    public float PauseAfter { get; set; } = 0f;

    /// <summary>
    /// An omitted duration is stored as zero.
    /// </summary>
    public void Add(Action action, float duration = 0f) =>
        _entries.Add(new AnimationItem(action, duration));
}
