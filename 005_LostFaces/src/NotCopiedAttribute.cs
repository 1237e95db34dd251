using System;

/// <summary>
/// Excludes a <see cref="CardState"/> property from being copied onto the copy card spawned by the
/// Duplicate ability. Leave completely unmarked to opt into the automatic copy path.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class NotCopiedAttribute : Attribute { }
