/*
 * A serializable value pair holding a column's integer height and offset.
 */
using System;

[Serializable]
public struct BoardColumn {
    public int Height;
    public int Offset;
}
