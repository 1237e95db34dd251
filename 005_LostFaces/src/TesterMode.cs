/// <summary>
/// Two tester modes, progression or free testing, with Progression as the default.
/// </summary>
public enum TesterMode {
    Progression,
    FreeTesting
}
