/*
 * Forwards analytics calls to Firebase Analytics, with InitializeAsync awaiting
 * FirebaseBootstrap.EnsureReady. LogEvent turns every parameter value into a string Parameter and,
 * when there is exactly one parameter, also stores that value as a user property named after the
 * event key.
 */
using Analytics;
using Cysharp.Threading.Tasks;
using Firebase.Analytics;
using System.Linq;

namespace Norvatia.Analytics.Firebase
{
    public class FirebaseAnalyticsService : IAnalyticsService
    {
        public async UniTask InitializeAsync()
        {
            await FirebaseBootstrap.EnsureReady();
        }

        public void SetUserId(string userId) => FirebaseAnalytics.SetUserId(userId);

        public void LogEvent(AnalyticsEvent analyticsEvent)
        {
            // Якщо у вас 1 параметр — ставимо його як userProperty
            if (analyticsEvent.Parameters is { Count: 1 })
            {
                // For key "level" with {score: 5}, this sets user property "level" to "5", and the
                // event is still logged below.
                FirebaseAnalytics.SetUserProperty(analyticsEvent.Key, analyticsEvent.Parameters.First().Value.ToString());
            }

            // An empty but non-null collection skips this branch and logs with zero parameters.
            if (analyticsEvent.Parameters == null)
            {
                FirebaseAnalytics.LogEvent(analyticsEvent.Key);
                return;
            }

            FirebaseAnalytics.LogEvent(
                analyticsEvent.Key,
                analyticsEvent.Parameters
                    .Select(param => new Parameter(param.Key, param.Value.ToString()))
                    .ToArray()
            );
        }

        public void LogInAppPurchase(decimal price, string currency, string iap_sku)
        {
        }

        public void LogInAppPurchase(double priceInUSD, string iap_sku)
        {
        }   
    }
}
