using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// Maps reef IDs to store product IDs; the public entry points always use the Google variants.
/// </summary>
public class PurchaseManager
{
    public static PurchaseManager instance;

    const string PRODUCTID_PREFIX = "com.cyralix.";
    const string REEF_PRODUCTID_PREFIX = "com.cyralix." + "florida.";

    public const string SUBSCRIPTION_ONEYEAR_PRODUCTID = null;

    public static StoreController_Dummy StoreController;

    public static string GetReefProductId(string reefId)
    {
        return GetReefProductId_Google(reefId);
    }

    public static string GetReefIdFromProductId(string productId)
    {
        return GetReefIdFromProductId_Google(productId);
    }

    ////////////// APPLE ///////////////

    public static string GetReefProductId_Apple(string reefId)
    {
        if (!Convention.IsReefId(reefId))
            return null;

        return REEF_PRODUCTID_PREFIX + reefId;
    }

    /// <summary>
    /// productId must not be null, since StartsWith is called on it before any check.
    /// </summary>
    public static string GetReefIdFromProductId_Apple(string productId)
    {
        if (!productId.StartsWith(PRODUCTID_PREFIX))
            return null;

        string reefId = Convention.GetReefId(productId.Remove(0, PRODUCTID_PREFIX.Length), RegexOptions.IgnoreCase);
        if (reefId == null)
            return null;
        return reefId;
    }

    ////////////// GOOGLE ///////////////

    public static string GetReefProductId_Google(string reefId)
    {
        if (!Convention.IsReefId(reefId))
            return null;

        // Product IDs are lower case here, while the reverse mapping returns the reef ID upper
        // case, so the round trip normalizes case.
        return REEF_PRODUCTID_PREFIX + reefId.ToLower();
    }

    public static string GetReefIdFromProductId_Google(string productId)
    {
        if (!productId.StartsWith(PRODUCTID_PREFIX))
            return null;

        // Only the shared prefix is stripped, so the reef-specific part of the prefix must be
        // matched by GetReefId itself.
        string reefId = Convention.GetReefId(productId.Remove(0, PRODUCTID_PREFIX.Length), RegexOptions.IgnoreCase);
        if (reefId == null)
            return null;
        return reefId.ToUpper();
    }

    /// <summary>
    /// Every reef is accessible and the store always reports initialized, regardless of purchases.
    /// </summary>
    public bool CanAccessReef(string m_reefID)
    {
        return true;
    }

    public bool IsInitialized()
    {
        return true;
    }

    public class StoreController_Dummy
    {
        public Products_Dummy products;

        public class Products_Dummy
        {
        }
    }
}

public class Product
{
    public class Definition_Dummy
    {
        public string id;
    }

    public class Metadata_Dummy
    {
        public string isoCurrencyCode;
        public decimal localizedPrice;
    }

    public Definition_Dummy definition;
    public Metadata_Dummy metadata;
    public bool availableToPurchase;
}
