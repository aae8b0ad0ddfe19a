/*
 * Maps reef ids to store product ids and back, and serves product lookups and purchases from an
 * in-memory dummy store. Lookups and buys go through FindAvailableProduct, which creates the
 * shared static StoreController on first use. It returns a product only when that product is
 * offered with metadata. Buy announces a checkout and shows a payment failed popup without calling
 * ProcessPurchase; ProcessPurchase records a paid reef or subscription and fires the transaction
 * and update events. CanAccessReef and IsInitialized return true for any input.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class PurchaseManager
{
    /// <summary>
    /// Not assigned in this class.
    /// </summary>
    public static PurchaseManager instance;

    const string PRODUCTID_PREFIX = "com.cyralix.";
    /// <summary>
    /// Reef product ids add a region segment after the general prefix; parsing strips only the
    /// general prefix.
    /// </summary>
    const string REEF_PRODUCTID_PREFIX = "com.cyralix." + "florida.";

    /// <summary>
    /// Being null, FindAvailableProduct rejects it, so getSubscriptionDetails returns null and
    /// BuyYearlySubscription fires OnItemNotAvailableForPurchase.
    /// </summary>
    public const string SUBSCRIPTION_ONEYEAR_PRODUCTID = null;

    /// <summary>
    /// Static and shared by every PurchaseManager; InitializePurchasing creates it once and keeps
    /// its product list afterwards.
    /// </summary>
    public static StoreController_Dummy StoreController;

    /// <summary>
    /// Both directions route to the Google form, which lowercases ids when building and uppercases
    /// them when parsing.
    /// </summary>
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
    /// productId must not be null, since StartsWith is called on it. Only the general prefix is
    /// removed, so the region segment stays in the text given to Convention.GetReefId, which
    /// matches case-insensitively; the Apple form returns the match in its found case.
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

        // Returns null for anything Convention.IsReefId rejects, which makes the later lookup
        // report the product as unavailable.
        return REEF_PRODUCTID_PREFIX + reefId.ToLower();
    }

    public static string GetReefIdFromProductId_Google(string productId)
    {
        if (!productId.StartsWith(PRODUCTID_PREFIX))
            return null;

        string reefId = Convention.GetReefId(productId.Remove(0, PRODUCTID_PREFIX.Length), RegexOptions.IgnoreCase);
        if (reefId == null)
            return null;
        // Uppercasing undoes the lowercasing of GetReefProductId_Google for ids that were
        // uppercase.
        return reefId.ToUpper();
    }

    public bool CanAccessReef(string m_reefID)
    {
        return true;
    }

    public bool IsInitialized()
    {
        return true;
    }

    /// <summary>
    /// Connects the dummy store. It has no backend, so it knows no product until one is added to
    /// StoreController.products.all.
    /// </summary>
    public void InitializePurchasing()
    {
        // Only the first call creates the controller, so products added to
        // StoreController.products.all survive later calls.
        if (StoreController == null)
            StoreController = new StoreController_Dummy { products = new StoreController_Dummy.Products_Dummy() };
    }

    public ProductInfo GetReefProductDetails(string reefId)
    {
        return GetProductDetails(GetReefProductId(reefId));
    }

    public ProductInfo getSubscriptionDetails()
    {
        return GetProductDetails(SUBSCRIPTION_ONEYEAR_PRODUCTID);
    }

    /// <summary>
    /// Null unless the store offers the product with a price.
    /// </summary>
    ProductInfo GetProductDetails(string productId)
    {
        // Null is returned for unknown, unavailable or metadata-less products as well as for a
        // null id.
        Product product = FindAvailableProduct(productId);
        if (product == null)
            return null;
        Price price = Price.Get(product);
        // title repeats the product id and description stays null; priceString is the ISO code, a
        // space and the amount.
        return new ProductInfo { productId = productId, price = price, priceString = price.ToString(), title = productId, available = true };
    }

    Product FindAvailableProduct(string productId)
    {
        // Calling InitializePurchasing here lets lookups work before any explicit initialization.
        InitializePurchasing();
        if (productId == null)
            return null;
        // Matches ids exactly and case-sensitively and takes the first match.
        Product product = StoreController.products.all.Find(p => p.definition != null && p.definition.id == productId);
        return product != null && product.availableToPurchase && product.metadata != null ? product : null;
    }

    public void BuyYearlySubscription()
    {
        Buy(SUBSCRIPTION_ONEYEAR_PRODUCTID, "Subscription");
    }

    public void BuyReef(string reefId)
    {
        // An id rejected by Convention.IsReefId becomes null, so OnItemNotAvailableForPurchase
        // fires with null.
        Buy(GetReefProductId(reefId), "Reef");
    }

    /// <summary>
    /// A product the store does not offer fires "OnItemNotAvailableForPurchase". Otherwise the
    /// checkout is announced and the store is asked; the dummy store answers unpaid, which shows
    /// the payment failed popup.
    /// </summary>
    void Buy(string productId, string category)
    {
        Product product = FindAvailableProduct(productId);
        if (product == null)
        {
            UnityEngine.Debug.LogWarning("Product not available for purchase: " + productId);
            EventManager.instance.fire<string>("OnItemNotAvailableForPurchase", productId);
            return;
        }

        // OnCheckout fires before the outcome is known, so listeners see a checkout even for the
        // unpaid result below.
        EventManager.instance.fire<ProductData>("OnCheckout", new ProductData { productId = productId, category = category, price = Price.Get(product) });
        UnityEngine.Debug.Log("Purchase of " + productId + " not paid: the store answered unpaid");
        // The popup is shown only when RegionMapReferences.instance and its popups controller are
        // set; otherwise the outcome is only logged.
        if (RegionMapReferences.instance != null && RegionMapReferences.instance.refs.UI_popupsController != null)
            RegionMapReferences.instance.refs.UI_popupsController.showPaymentFailedOfflinePopup();
    }

    /// <summary>
    /// The store's answer for a paid purchase: unlocks it locally, registers the transaction (for
    /// the purchase log) and tells the UI. The dummy store never calls it.
    /// </summary>
    public void ProcessPurchase(Product product, string transactionId)
    {
        string productId = product.definition.id;
        // The reef test comes first; any product that does not parse as a reef is labelled
        // Subscription in the event data below.
        string reefId = GetReefIdFromProductId(productId);
        if (reefId != null)
            PlayerPrefsDatabase.instance.addReefPurchase(reefId);
        else if (productId == SUBSCRIPTION_ONEYEAR_PRODUCTID)
            PlayerPrefsDatabase.instance.setSubscription(product, DateTime.UtcNow.AddYears(1));

        var productData = new ProductData { productId = productId, category = reefId != null ? "Reef" : "Subscription", price = Price.Get(product) };
        EventManager.instance.fire<TransactionData>("OnTransactionRegistered", new TransactionData { transactionId = transactionId, product = productData, purchaseDate = DateTime.UtcNow });
        // Fired after the transaction event so listeners can refresh from the updated records.
        EventManager.instance.fire("OnUpdatePurchases");
    }

    /// <summary>
    /// Asks the store for earlier purchases; the dummy store has none to give back.
    /// </summary>
    public void RestorePurchases()
    {
        InitializePurchasing();
        UnityEngine.Debug.Log("Restore purchases: the store returned no purchases");
        EventManager.instance.fire("OnUpdatePurchases");
    }

    /// <summary>
    /// The dummy store has no backend; products exist only once code adds them to products.all.
    /// </summary>
    public class StoreController_Dummy
    {
        public Products_Dummy products;

        public class Products_Dummy
        {
            public List<Product> all = new List<Product>();
        }
    }
}

/// <summary>
/// Holds just the fields PurchaseManager and Price read: an id, a currency and price, and an
/// availability flag.
/// </summary>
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
