/*
 * Analytics handler that overrides the base AnalyticsEventHandler's generic, purchase and checkout
 * event hooks; Start and every override have empty bodies, so calls return at once.
 */
using System.Collections.Generic;
using static ZENRILIA_Analytics;

public class Facebook_Analytics : AnalyticsEventHandler
{
    private void Start()
    {
    }

    public override void SendEvent(EventType eventType, Dictionary<string, object> parameters = null, int value = -1)
    {
    }

    public override void SendPurchaseEvent(TransactionData transaction) 
    {
    }

    public override void SendCheckoutEvent(ProductData product)
    {
    }
}
