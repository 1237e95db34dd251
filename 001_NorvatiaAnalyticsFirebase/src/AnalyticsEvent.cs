using System.Collections.Generic;

namespace Analytics
{
    /// <summary>
    /// A named event; Parameters maps names to values and may be null.
    /// </summary>
    public record AnalyticsEvent(string Key, IReadOnlyDictionary<string, object> Parameters = null);
}
