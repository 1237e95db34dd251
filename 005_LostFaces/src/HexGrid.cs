using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One side of the board. Column i holds Height hexes from row Offset up, row 0 being the bottom;
/// its axial Q is columnOrigin + i, so two sides with different origins never share a hex. Local
/// positions are centred on the grid.
/// </summary>
public sealed class HexGrid
{
    private static readonly float Sqrt3 = (float)Math.Sqrt(3);

    private readonly BoardColumn[] _columns;
    private readonly int _columnOrigin;

    public HexLayout Layout { get; }
    public int Width => _columns.Length;
    /// <summary>Rows spanned by the tallest column, offset included.</summary>
    public int Height { get; }
    /// <summary>Middle of the middle column: the enemy's tile and the fallback spawn.</summary>
    public Hex CenterSeed { get; }
    /// <summary>Bottom of the middle column: the hero's tile.</summary>
    public Hex BottomCenter { get; }

    public HexGrid(BoardColumn[] columns, float hexSize, int columnOrigin)
    {
        _columns = columns ?? Array.Empty<BoardColumn>();
        _columnOrigin = columnOrigin;
        foreach (var column in _columns)
            Height = Math.Max(Height, column.Offset + column.Height);
        Layout = new HexLayout(this, hexSize);
        if (Width == 0)
            return;
        var mid = Width / 2;
        CenterSeed = FromOffset(mid, _columns[mid].Offset + _columns[mid].Height / 2);
        BottomCenter = FromOffset(mid, _columns[mid].Offset);
    }

    /// <summary>x is the axial column, y the row counted from the bottom.</summary>
    public static Vector2Int AxialToOffset(Hex hex) => new Vector2Int(hex.Q, hex.R + (hex.Q - (hex.Q & 1)) / 2);

    /// <summary>Column index within this grid, from 0.</summary>
    public int Column(Hex hex) => hex.Q - _columnOrigin;

    public bool Contains(Hex hex)
    {
        var column = Column(hex);
        if (column < 0 || column >= Width)
            return false;
        var row = AxialToOffset(hex).y;
        return row >= _columns[column].Offset && row < _columns[column].Offset + _columns[column].Height;
    }

    public IEnumerable<Hex> AllTiles()
    {
        for (var i = 0; i < Width; i++)
            for (var row = _columns[i].Offset; row < _columns[i].Offset + _columns[i].Height; row++)
                yield return FromOffset(i, row);
    }

    public Vector2 ToLocal(Hex hex)
    {
        var column = Column(hex);
        var row = AxialToOffset(hex).y;
        return new Vector2(Layout.Size * 1.5f * (column - (Width - 1) / 2f),
            Layout.Size * Sqrt3 * (row + (column & 1) / 2f - (Height - 1) / 2f));
    }

    /// <summary>The hex whose cell holds the point; it may lie off the grid.</summary>
    public Hex FromLocal(Vector2 local)
    {
        // Fractional axial coordinates relative to column 0, rounded in cube space.
        var q = local.x / (Layout.Size * 1.5f) + (Width - 1) / 2f;
        var r = local.y / (Layout.Size * Sqrt3) + (Height - 1) / 2f - q / 2f;
        var s = -q - r;
        int rq = (int)Math.Round(q), rr = (int)Math.Round(r), rs = (int)Math.Round(s);
        float dq = Math.Abs(rq - q), dr = Math.Abs(rr - r), ds = Math.Abs(rs - s);
        if (dq > dr && dq > ds)
            rq = -rr - rs;
        else if (dr > ds)
            rr = -rq - rs;
        return FromOffset(rq, rr + (rq - (rq & 1)) / 2);
    }

    private Hex FromOffset(int column, int row)
    {
        var q = _columnOrigin + column;
        return new Hex(q, row - (q - (q & 1)) / 2);
    }
}

/// <summary>
/// Size and outline of a grid's hexes; Size is the centre-to-corner distance.
/// </summary>
public sealed class HexLayout
{
    private readonly HexGrid _grid;

    public float Size { get; }

    public HexLayout(HexGrid grid, float size)
    {
        _grid = grid;
        Size = size;
    }

    /// <summary>The six corners in local space, counter-clockwise from the right.</summary>
    public Vector2[] Corners(Hex hex)
    {
        var center = _grid.ToLocal(hex);
        var corners = new Vector2[6];
        for (var i = 0; i < 6; i++)
        {
            var angle = Math.PI / 3 * i;
            corners[i] = new Vector2(center.x + Size * (float)Math.Cos(angle), center.y + Size * (float)Math.Sin(angle));
        }
        return corners;
    }
}
