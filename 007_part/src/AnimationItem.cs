using System;

/// <summary>
/// One step of an AnimationBuffer: what to run and how long it takes.
/// </summary>
public record AnimationItem(Action Action, float Duration);
