// Stand-in for Unity Analytics (UnityEngine.Analytics): nothing is sent; each custom event is
// reported on screen with its data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok
    }

    public static class Analytics
    {
        // Reports "analytics: <name> {k=v, k=v}".
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            string data = eventData == null
                ? ""
                : string.Join(", ", eventData.Select(e => e.Key + "=" + Format(e.Value)));
            Host.Report("analytics: " + customEventName + " {" + data + "}");
            return AnalyticsResult.Ok;
        }

        private static string Format(object value)
        {
            if (value == null)
            {
                return "null";
            }

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
