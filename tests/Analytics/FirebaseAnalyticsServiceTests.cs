/*
 * Checks the Firebase-backed analytics service against the FirebaseApp and FirebaseAnalytics
 * classes, whose static state the constructor resets before each test: the dependency status to
 * report, a count of dependency checks, and the Sent list, which records each forwarded call as
 * text. Tests block on async initialization through Engine.Wait and then compare Sent against
 * exact strings, so both call order and parameter order matter. Initialization is shared through
 * the static task of FirebaseBootstrap, so that task is cleared by reflection first.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Analytics;
using Cysharp.Threading.Tasks;
using Firebase;
using Firebase.Analytics;
using Norvatia.Analytics.Firebase;
using StandIn;
using Xunit;

/// <summary>
/// Being in the "Engine" collection means xUnit never runs this class in parallel with the other
/// classes that change the same static Engine and Firebase state.
/// </summary>
[Collection("Engine")]
public class FirebaseAnalyticsServiceTests
{
    /// <summary>
    /// xUnit builds the class anew for each Fact, so every test gets a fresh service, and tests
    /// that need a second caller create another instance.
    /// </summary>
    readonly FirebaseAnalyticsService _service = new();

    public FirebaseAnalyticsServiceTests()
    {
        Engine.Reset();
        // FirebaseBootstrap keeps its task for the whole process, as the app would; each test starts a new one.
        typeof(FirebaseBootstrap).GetField("_task", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        // Every test starts with dependencies available and no checks counted; the failure test
        // overrides Status before it initializes.
        FirebaseApp.Status = DependencyStatus.Available;
        FirebaseApp.DependencyChecks = 0;
        FirebaseAnalytics.Sent.Clear();
    }

    // The example of README.md, as written there.
    static async UniTask ReadmeExample()
    {
        IAnalyticsService analytics = new FirebaseAnalyticsService();
        await analytics.InitializeAsync();
        analytics.SetUserId("player-42");
        analytics.LogEvent(new AnalyticsEvent("level_completed",
            new Dictionary<string, object> { ["level"] = 3, ["stars"] = 2 }));
    }

    [Fact]
    public void ReadmeExampleRunsAndSendsTheUserAndTheEvent()
    {
        Engine.Wait(ReadmeExample());
        // The user id is sent before the event, and parameters follow the dictionary's insertion
        // order, so level=3 comes before stars=2.
        Assert.Equal(new[] { "SetUserId player-42", "LogEvent level_completed level=3 stars=2" }, FirebaseAnalytics.Sent);
    }

    [Fact]
    public void InitializeChecksDependenciesOnceForAllCallers()
    {
        // Two separate instances initialize, yet the count stays 1 because both await the one
        // static task held by FirebaseBootstrap.
        Engine.Wait(_service.InitializeAsync());
        Engine.Wait(new FirebaseAnalyticsService().InitializeAsync());
        Assert.Equal(1, FirebaseApp.DependencyChecks);
    }

    [Fact]
    public void InitializeFailsEveryCallerWhenDependenciesAreUnavailable()
    {
        FirebaseApp.Status = DependencyStatus.Unavailable;
        // The first caller gets InvalidOperationException, and the second instance gets the same
        // failure without a new check, so a failed result is kept rather than retried.
        Assert.Throws<InvalidOperationException>(() => Engine.Wait(_service.InitializeAsync()));
        Assert.Throws<InvalidOperationException>(() => Engine.Wait(new FirebaseAnalyticsService().InitializeAsync()));
        Assert.Equal(1, FirebaseApp.DependencyChecks);
    }

    [Fact]
    public void LogEventWithNoneOneOrSeveralParameters()
    {
        _service.LogEvent(new AnalyticsEvent("opened"));
        _service.LogEvent(new AnalyticsEvent("chapter", new Dictionary<string, object> { ["id"] = 2 }));
        _service.LogEvent(new AnalyticsEvent("won", new Dictionary<string, object> { ["turns"] = 7, ["hero"] = "rufus" }));
        // The chapter event also produces SetUserProperty chapter=2 ahead of its LogEvent, while
        // opened and won produce only LogEvent.
        Assert.Equal(new[] { "LogEvent opened", "SetUserProperty chapter=2", "LogEvent chapter id=2", "LogEvent won turns=7 hero=rufus" },
            FirebaseAnalytics.Sent);
    }

    [Fact]
    public void PurchasesAreAcceptedAndNothingIsSent()
    {
        // Both overloads are expected to send nothing: a decimal price with a currency, and a
        // double price with only a product.
        _service.LogInAppPurchase(4.99m, "EUR", "deck_pack");
        _service.LogInAppPurchase(5.49, "deck_pack");
        Assert.Empty(FirebaseAnalytics.Sent);
    }
}
