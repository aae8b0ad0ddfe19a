/*
 * Sends the app's analytics events to Firebase Analytics. Start creates a FirebaseApp with the
 * configured tracking id and turns collection on. SendEvent maps the event type to an event name
 * and converts the parameter dictionary to Firebase parameters. The purchase and checkout methods
 * build price, currency, category and item parameters from the product data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Firebase;
using Firebase.Analytics;

public class Firebase_Analytics : AnalyticsEventHandler
{
  [Header("Tracking")]
  public string m_trackingCode;

  #region Private Vars
  private FirebaseApp m_firebaseApp;
  #endregion

  #region MonoBehaviour Functions
  void Start()
  {
    AppOptions options = new AppOptions();
    options.GoogleAnalyticsTrackingId = m_trackingCode;
    m_firebaseApp = FirebaseApp.Create(options);

    FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);
  }
  #endregion

  #region Private Functions
  
  /// <summary>
  /// Renames parameter keys before logging: the Screen key becomes an empty name, and every other
  /// key passes through unchanged.
  /// </summary>
  private string ResolveParameterKey(string key)
  {
    switch (key)
    {
      case "Screen":
        return string.Empty;

    }
    return key;
  }

  private Parameter[] GetEventParameters(Dictionary<string, object> parameters)
  {
    List<Parameter> result = new List<Parameter>();
    string newKey;
    foreach (KeyValuePair<string, object> param in parameters)
    {
      newKey = ResolveParameterKey(param.Key);
      // Only double and Int64 values become numeric parameters, with the Int64 cast to double;
      // anything else, such as an int or a PlanSavingMethod value, is sent as its string form.
      if (param.Value is double)
        result.Add(new Parameter(newKey, (double)param.Value));
      else if (param.Value is Int64)
        result.Add(new Parameter(newKey, (double)((Int64)param.Value)));
      else
        result.Add(new Parameter(newKey, Convert.ToString(param.Value)));
    }

    return result.ToArray();
  }

  /// <summary>
  /// Expects a non-null dictionary. ZENRILIA_Analytics always supplies one, so a direct caller
  /// passing null would fail in the foreach.
  /// </summary>
  public override void SendEvent(ZENRILIA_Analytics.EventType eventType, Dictionary<string, object> parameters = null, int value = -1)
  {
    // Screen_Enter and CrossLink_Clicked get their own names; every other event type, such as
    // PlanMode_Started, is logged as user_action, and value is not sent.
    string eventString = "user_action";
    switch (eventType)
    {
      case ZENRILIA_Analytics.EventType.Screen_Enter:
        eventString = "screen_enter";
        break;
      case ZENRILIA_Analytics.EventType.CrossLink_Clicked:
        eventString = "crossLink_clicked";
        break;
    }

    FirebaseAnalytics.LogEvent(eventString, GetEventParameters(parameters) );
  }

  private Parameter[] GetTransactionParameters(TransactionData transaction)
  {
    List<Parameter> result = new List<Parameter>();

    // Price is sent as a double converted from LocalizedPrice, and quantity is always 1.
    result.Add(new Parameter(FirebaseAnalytics.ParameterPrice, (double)transaction.product.price.LocalizedPrice));
    result.Add(new Parameter(FirebaseAnalytics.ParameterCurrency, transaction.product.price.IsoCurrencyCode));
    result.Add(new Parameter(FirebaseAnalytics.ParameterItemCategory, transaction.product.category));
    result.Add(new Parameter(FirebaseAnalytics.ParameterItemId, transaction.product.productId));
    result.Add(new Parameter(FirebaseAnalytics.ParameterTransactionId, transaction.transactionId));
    result.Add(new Parameter(FirebaseAnalytics.ParameterQuantity, 1.0));

    return result.ToArray();
  }

  public override void SendPurchaseEvent(TransactionData transaction)
  {
    // Reached through ZENRILIA_Analytics when OnTransactionSuccess fires, which LambdaLogger does
    // after a successful purchase callback.
    FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventEcommercePurchase, GetTransactionParameters(transaction));
  }

  private Parameter[] GetProductParameters(ProductData product)
  {
    List<Parameter> result = new List<Parameter>();

    // Same fields as the purchase parameters, minus transaction id and quantity.
    result.Add(new Parameter(FirebaseAnalytics.ParameterPrice, (double)product.price.LocalizedPrice));
    result.Add(new Parameter(FirebaseAnalytics.ParameterCurrency, product.price.IsoCurrencyCode));
    result.Add(new Parameter(FirebaseAnalytics.ParameterItemCategory, product.category));
    result.Add(new Parameter(FirebaseAnalytics.ParameterItemId, product.productId));

    return result.ToArray();
  }

  public override void SendCheckoutEvent(ProductData product)
  {
    FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventBeginCheckout, GetProductParameters(product));
  }

  #endregion

  #region Event Handlers

  #endregion
}
