// Stands in for Firebase Analytics: each event is written to the log.
using UnityEngine;

namespace Firebase.Analytics
{
    public class Parameter
    {
        readonly string name;
        readonly object value;

        public Parameter(string parameterName, string parameterValue) { name = parameterName; value = parameterValue; }
        public Parameter(string parameterName, long parameterValue) { name = parameterName; value = parameterValue; }
        public Parameter(string parameterName, double parameterValue) { name = parameterName; value = parameterValue; }

        public override string ToString() { return name + "=" + value; }
    }

    public static class FirebaseAnalytics
    {
        public const string EventEarnVirtualCurrency = "earn_virtual_currency";
        public const string EventPostScore = "post_score";
        public const string EventSpendVirtualCurrency = "spend_virtual_currency";
        public const string ParameterCharacter = "character";
        public const string ParameterItemName = "item_name";
        public const string ParameterLevel = "level";
        public const string ParameterScore = "score";
        public const string ParameterValue = "value";
        public const string ParameterVirtualCurrencyName = "virtual_currency_name";

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            // Unlike the Firebase SDK, which queues each event for upload, nothing leaves the
            // process here.
            Debug.Log("Analytics event " + name + ": " + string.Join<Parameter>(", ", parameters));
        }
    }
}
