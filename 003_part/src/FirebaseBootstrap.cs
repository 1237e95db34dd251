/*
 * Runs the Firebase dependency check once and gives every caller the same task, which yields the
 * default app or faults if dependencies are unavailable.
 */
using System;
using System.Threading.Tasks;
using Firebase;

public static class FirebaseBootstrap
{
    private static readonly object _lock = new object();
    private static Task<FirebaseApp> _task;
    private static FirebaseApp _app;

    public static Task<FirebaseApp> EnsureReady()
    {
        lock (_lock)
        {
            // A faulted task stays cached, so later calls get the same failure without checking
            // again.
            if (_task != null) return _task;
            _task = EnsureReadyInternal();
            return _task;
        }
    }

    private static async Task<FirebaseApp> EnsureReadyInternal()
    {
        var status = await FirebaseApp.CheckAndFixDependenciesAsync();
        if (status != DependencyStatus.Available)
            throw new InvalidOperationException("Firebase dependencies not available: " + status);

        _app = FirebaseApp.DefaultInstance;
        return _app;
    }
}
