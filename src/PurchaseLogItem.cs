using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Payload of the "Purchase-Callback" lambda. Date and price are set as m_ values and written as
/// an ISO 8601 UTC string and a number.
/// </summary>
[Serializable]
public class PurchaseLogItem : IJSONObject
{
    public string transactionId;
    public string deviceId;
    public string productId;
    public string purchaseDate;
    public string currency;
    public double price;
    public string platform;
    public string environment;

    [NonSerialized] public DateTime m_purchaseDate;
    [NonSerialized] public decimal m_price;

    public PurchaseLogItem(bool useDistributionEnvironment)
    {
        environment = useDistributionEnvironment ? "distribution" : "development";
    }

    public string ToJson()
    {
        purchaseDate = m_purchaseDate.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        price = (double)m_price;
        return JsonUtility.ToJson(this);
    }
}
