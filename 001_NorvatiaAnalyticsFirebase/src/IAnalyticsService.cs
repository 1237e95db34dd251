/*
 * Analytics back-end contract: an asynchronous start-up, a user id, named events, and in-app
 * purchases in two price forms.
 */
using Cysharp.Threading.Tasks;

namespace Analytics
{
    public interface IAnalyticsService
    {
        UniTask InitializeAsync();
        void SetUserId(string userId);
        void LogEvent(AnalyticsEvent analyticsEvent);
        void LogInAppPurchase(decimal price, string currency, string iap_sku);
        void LogInAppPurchase(double priceInUSD, string iap_sku);
    }
}
