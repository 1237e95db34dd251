/// <summary>
/// The hand insert point is end, start or middle, and End is the default.
/// </summary>
public enum HandInsertPosition {
    End,
    Start,
    Middle
}
