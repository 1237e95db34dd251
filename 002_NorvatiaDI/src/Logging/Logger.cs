namespace Norvatia.Logging
{
    /// <summary>
    /// The project's log: one line a message, through Unity's console.
    /// </summary>
    public static class Logger
    {
        public static void LogInfo(string message) => UnityEngine.Debug.Log(message);

        public static void LogWarning(string message) => UnityEngine.Debug.LogWarning(message);

        public static void LogError(string message) => UnityEngine.Debug.LogError(message);
    }
}
