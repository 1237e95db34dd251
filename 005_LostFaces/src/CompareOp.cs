/// <summary>
/// Six operators naming how two values are compared; Equal is the default.
/// </summary>
public enum CompareOp {
    Equal,
    NotEqual,
    Less,
    LessOrEqual,
    Greater,
    GreaterOrEqual
}
