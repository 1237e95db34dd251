/*
 * Bit flags naming button animation effects, each one bit, combinable with bitwise OR.
 */
using System;

[Flags]
public enum ButtonAnimationFlags
{
    None = 0,
    Offset = 1 << 0,
    Scale = 1 << 1,
    Overlay = 1 << 2,
    TextColor = 1 << 3,
    OverlayColor = 1 << 4
}
