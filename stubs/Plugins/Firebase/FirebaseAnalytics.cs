// Stands in for Firebase Analytics for Unity (Firebase.Analytics): sends nothing; it records each event logged, with its parameters, and the user properties set.
using System.Collections.Generic;

namespace Firebase.Analytics
{
    public class Parameter
    {
        public readonly string Name;
        public readonly object Value;

        public Parameter(string parameterName, string parameterValue) { Name = parameterName; Value = parameterValue; }
        public Parameter(string parameterName, long parameterValue) { Name = parameterName; Value = parameterValue; }
        public Parameter(string parameterName, double parameterValue) { Name = parameterName; Value = parameterValue; }
    }

    public static class FirebaseAnalytics
    {
        public const string EventEarnVirtualCurrency = "earn_virtual_currency";
        public const string EventEcommercePurchase = "ecommerce_purchase";
        public const string EventLevelUp = "level_up";
        public const string EventSpendVirtualCurrency = "spend_virtual_currency";
        public const string ParameterCurrency = "currency";
        public const string ParameterItemId = "item_id";
        public const string ParameterItemName = "item_name";
        public const string ParameterLevel = "level";
        public const string ParameterLocation = "location";
        public const string ParameterValue = "value";
        public const string ParameterVirtualCurrencyName = "virtual_currency_name";

        /// <summary>The events logged, in order: (name, parameters).</summary>
        public static readonly List<KeyValuePair<string, Parameter[]>> Logged = new List<KeyValuePair<string, Parameter[]>>();

        public static readonly Dictionary<string, string> UserProperties = new Dictionary<string, string>();

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            Logged.Add(new KeyValuePair<string, Parameter[]>(name, parameters));
        }

        public static void SetUserProperty(string name, string property)
        {
            // A null property is stored here as a null entry, while Firebase removes the user
            // property instead.
            UserProperties[name] = property;
        }
    }
}
