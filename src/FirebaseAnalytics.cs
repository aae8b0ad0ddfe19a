using Firebase;
using Firebase.Analytics;
using UnityEngine;

/*
 * Wrapper API documentation: https://firebase.google.com/docs/reference/unity/namespace/firebase/analytics/analytics
 * Definitions for the names use here: https://firebase.google.com/docs/reference/unity/class/firebase/analytics/firebase-analytics
 */
internal class FirebaseAnalytics
{
    /// <summary>
    /// All names are empty strings, so any event or parameter built from them carries no name.
    /// </summary>
    public const string ParameterCurrency = "";
    public const string ParameterItemCategory = "";
    public const string ParameterItemId = "";
    public const string ParameterItemName = "";
    public const string ParameterPrice = "";
    public const string ParameterTransactionId = "";
    public const string ParameterQuantity = "";
    public const string EventEcommercePurchase = "";
    public const string EventBeginCheckout = "";

    private static bool m_collectionEnabled = true;

    public static void SetAnalyticsCollectionEnabled(bool enabled)
    {
        m_collectionEnabled = enabled;
    }

    /// <summary>
    /// Records the event as a log line while collection is enabled.
    /// </summary>
    public static void LogEvent(string name, params Parameter[] parameters)
    {
        if (m_collectionEnabled)
        {
            Debug.Log("Firebase event: " + name + " (" + string.Join(", ", (object[])parameters) + ")");
        }
    }
}
