using System;

/// <summary>
/// Axial coordinate of a board hex (columns of flat-topped hexes): Q is the column, R the axial
/// row. Two hexes are adjacent when their distance is 1.
/// </summary>
public readonly struct Hex : IEquatable<Hex>
{
    public int Q { get; }
    public int R { get; }

    public Hex(int q, int r)
    {
        Q = q;
        R = r;
    }

    public static int Distance(Hex a, Hex b)
    {
        int dq = a.Q - b.Q, dr = a.R - b.R;
        return (Math.Abs(dq) + Math.Abs(dr) + Math.Abs(dq + dr)) / 2;
    }

    public bool Equals(Hex other) => Q == other.Q && R == other.R;
    public override bool Equals(object obj) => obj is Hex other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(Q, R);
    public static bool operator ==(Hex a, Hex b) => a.Equals(b);
    public static bool operator !=(Hex a, Hex b) => !a.Equals(b);
    public override string ToString() => $"({Q},{R})";
}
