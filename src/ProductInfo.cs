/*
 * Plain data record describing a store product, as returned by PurchaseManager lookups.
 */
using UnityEngine;

public class ProductInfo
{
    public string productId;
    public Price price;
    public string priceString;
    public string title;
    public string description;
    public bool available;
}
