// Stands in for the Firebase SDK (Firebase.App and Firebase.Analytics): the dependency check answers
// with FirebaseApp.Status (a test or host may set it to Unavailable), and analytics keeps what it is
// sent in FirebaseAnalytics.Sent and prints it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus { Available, Unavailable }

    public sealed class FirebaseApp
    {
        public static DependencyStatus Status = DependencyStatus.Available;
        public static int DependencyChecks;

        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp();

        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            DependencyChecks++;
            Console.WriteLine("[Firebase] dependency check: " + Status);
            return Task.FromResult(Status);
        }
    }
}

namespace Firebase.Analytics
{
    public class Parameter
    {
        public readonly string Name, Value;
        public Parameter(string parameterName, string parameterValue) { Name = parameterName; Value = parameterValue; }
        public override string ToString() => Name + "=" + Value;
    }

    public static class FirebaseAnalytics
    {
        public static readonly List<string> Sent = new();

        static void Send(string line)
        {
            Sent.Add(line);
            Console.WriteLine("[Firebase Analytics] " + line);
        }

        public static void SetUserId(string userId) => Send("SetUserId " + userId);
        public static void SetUserProperty(string name, string property) => Send($"SetUserProperty {name}={property}");
        public static void LogEvent(string name) => Send("LogEvent " + name);
        public static void LogEvent(string name, params Parameter[] parameters) =>
            Send($"LogEvent {name} {string.Join(" ", parameters.Select(p => p.ToString()))}");
    }
}
