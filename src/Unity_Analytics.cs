/*
 * Forwards events to Unity Analytics: each event becomes a custom event named after its EventType,
 * with the parameter dictionary passed as is. Purchases send the product id, localized price and
 * currency code.
 */
using System.Collections.Generic;
using UnityEngine.Analytics;

public class Unity_Analytics : AnalyticsEventHandler
{

  #region MonoBehaviour Functions
  void Start()
  {
    
  }
  #endregion

  #region Public Functions
  public override void SendEvent(ZENRILIA_Analytics.EventType eventType, Dictionary<string, object> parameters = null, int value = -1)
  {
    Analytics.CustomEvent(eventType.ToString(), parameters);
  }

  public override void SendPurchaseEvent(TransactionData transaction)
  {
    ProductData product = transaction.product;
    Analytics.Transaction(product.productId, product.price.LocalizedPrice, product.price.IsoCurrencyCode);
  }

  public override void SendCheckoutEvent(ProductData product)
  {

  }
  #endregion
}
