/*
 * Sends analytics to Google Analytics through a GoogleAnalyticsV4 component that Awake adds and
 * configures from the Inspector fields. Screen entries become screen views and other events become
 * User_Action events. Purchases log a transaction plus a single item.
 */
using System.Collections.Generic;
using UnityEngine;

public class Google_Analytics : AnalyticsEventHandler
{
  [Header("Tracking")]
  public string m_trackingCode;

  [Header("Product")]
  public string m_productName;
  public string m_bundleIdentifier;
  public string m_bundleVersion;
  public bool m_sendAdTracker = true;

  public int m_sessionTimeout = 1800;

  #region MonoBehaviour Functions
  void Start()
  {

  }

  void Awake()
  {
    // If another Google_Analytics is found, this instance returns without adding or starting a
    // tracker.
    Google_Analytics[] analytics = FindObjectsOfType<Google_Analytics>();
    if (analytics.Length > 1)
      return;

    GoogleAnalyticsV4 googleAnalytics = gameObject.AddComponent<GoogleAnalyticsV4>();
    googleAnalytics.sendLaunchEvent = true;

    googleAnalytics.sessionTimeout = m_sessionTimeout;
    googleAnalytics.androidTrackingCode = m_trackingCode;
    googleAnalytics.IOSTrackingCode = m_trackingCode;
    googleAnalytics.otherTrackingCode = m_trackingCode;

    googleAnalytics.productName = m_productName;
    googleAnalytics.bundleIdentifier = m_bundleIdentifier;
    googleAnalytics.bundleVersion = m_bundleVersion;
    googleAnalytics.enableAdId = m_sendAdTracker;

    // IP anonymization is switched on regardless of the Inspector fields.
    googleAnalytics.anonymizeIP = true;

    googleAnalytics.StartTracking();
  }
  #endregion

  #region Public Functions
  public override void SendEvent(ZENRILIA_Analytics.EventType eventType, Dictionary<string, object> parameters = null, int value = -1)
  {
    if (GoogleAnalyticsV4.instance != null)
    {
      // Needs the Screen key that ZENRILIA_Analytics puts in every Screen_Enter dictionary;
      // without it the event falls to the generic branch.
      if (eventType == ZENRILIA_Analytics.EventType.Screen_Enter && parameters.ContainsKey("Screen"))
      {
        GoogleAnalyticsV4.instance.LogScreen(parameters["Screen"] as string);
      }
      else
      {
        // The label is the first value enumerated, taken as a string: an empty dictionary leaves
        // it empty, and a non-string value such as a PlanSavingMethod makes it null.
        string label = string.Empty;
        foreach (KeyValuePair<string, object> param in parameters)
        {
          label = param.Value as string;
          break;
        }

        // The event type name is the action; the value passed in is not used, and 0 is sent
        // instead.
        GoogleAnalyticsV4.instance.LogEvent("User_Action", eventType.ToString(), label, 0);
      }
    }
    else
    {
      Debug.LogError("GoogleAnalyticsv4 is not initialized (NULL)");
    }
  }

  public override void SendPurchaseEvent(TransactionData transaction)
  {
    if (GoogleAnalyticsV4.instance != null)
    {
      ProductData product = transaction.product;

      if (Debug.isDebugBuild)
        Debug.Log("Sending Google Analytics Purchase Event: " + product.productId + ", " + transaction.transactionId);

      // Logs the transaction with the product category and price, then one item with the product
      // id passed twice and quantity 1.
      GoogleAnalyticsV4.instance.LogTransaction(transaction.transactionId, transaction.product.category, (double)transaction.product.price.LocalizedPrice, 0, 0, transaction.product.price.IsoCurrencyCode);
      GoogleAnalyticsV4.instance.LogItem(transaction.transactionId, product.productId, product.productId, product.category, (double)product.price.LocalizedPrice, 1, product.price.IsoCurrencyCode);
    }
    else
    {
      Debug.LogError("GoogleAnalyticsv4 is not initialized (NULL)");
    }
  }

  public override void SendCheckoutEvent(ProductData product)
  {
    
  }
  #endregion
}
