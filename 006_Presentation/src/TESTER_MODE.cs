/// <summary>
/// The build's tester mode; the host sets it from its command line.
/// </summary>
public static class TESTER_MODE
{
    public static TesterMode Value = TesterMode.Progression;
}
