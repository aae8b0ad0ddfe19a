/*
 * Shows the purchase screen for one reef. openPaymentScreen activates this object and fills in the
 * prices, title and reef count, while buy, subscribe and restore pass on to PurchaseManager. While
 * enabled, it closes itself on purchase updates and shows a popup for unavailable items. It fires
 * OnTogglePaymentScreen with true on enable and false on disable.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class UI_Payment : MonoBehaviour
{
    /// <summary>
    /// Set to this object in Awake; openPaymentScreen also fills it if it is still null.
    /// </summary>
    private GameObject m_paymentGO = null;
    [SerializeField]
    private GameObject m_restorePurchasesButtonGO = null;

    [SerializeField]
    private Text m_subscribePrice = null;
    [SerializeField]
    private Text m_buyPrice = null;
    [SerializeField]
    private TextLocalizer m_reefTitle = null;
    [SerializeField]
    private Text m_reefCount_1 = null;
    [SerializeField]
    private Text m_reefCount_2 = null;

    /// <summary>
    /// The reef chosen in the last initPaymentScreen call; buy uses its id.
    /// </summary>
    private UI_ReeflistElement m_reefToBuy = null;


    private void Awake() {
        m_paymentGO = gameObject;
    }

    private void OnEnable() {
        EventManager.instance.register( "OnUpdatePurchases", onUpdatePurchases );

        EventManager.instance.register<string>( "OnItemNotAvailableForPurchase" , ShowReefPurchaseNotAvailablePopup );

        EventManager.instance.fire<bool>( "OnTogglePaymentScreen", true );
    }
    private void OnDisable() {
        EventManager.instance.unregister( "OnUpdatePurchases" , onUpdatePurchases );

        EventManager.instance.unregister<string>( "OnItemNotAvailableForPurchase" , ShowReefPurchaseNotAvailablePopup );

        EventManager.instance.fire<bool>( "OnTogglePaymentScreen", false );
    }

    private void Start() {
        m_restorePurchasesButtonGO.SetActive( false );
    }

    private void onUpdatePurchases() {
        closePaymentScreen();
    }


    public void closePaymentScreen() {
        m_paymentGO.SetActive( false );
    }
    public void openPaymentScreen( UI_ReeflistElement reef ) {

        if ( m_paymentGO == null ) {
            m_paymentGO = gameObject;
        }

        m_paymentGO.SetActive( true );

        initPaymentScreen( reef );
    }

    private void ShowReefPurchaseNotAvailablePopup( string productId ) {
        RegionMapReferences.instance.refs.UI_popupsController.showPaymentReefIdNotAvailablePopup();
    }

    private void initPaymentScreen( UI_ReeflistElement reef ) {
        m_reefToBuy = reef;

        ProductInfo reefProductInfo = PurchaseManager.instance.GetReefProductDetails(reef.reefID);
        // With no product details for this reef, the not-available popup is shown and the screen
        // is closed before any text is set.
        if ( reefProductInfo == null ) {

            ShowReefPurchaseNotAvailablePopup( null );
            closePaymentScreen();
            return;
        }

        string shortIsoCurrencyCode;
        // Known currencies get a symbol prefix, so USD 4.99 shows as "$4.99"; other codes show the
        // code and a space, as in "GBP 4.99".
        if ( tryGetShortIsoCurrencyCode( reefProductInfo.price.IsoCurrencyCode , out shortIsoCurrencyCode ) ) {
            m_buyPrice.text = shortIsoCurrencyCode + reefProductInfo.price.LocalizedPrice;
        } else {
            m_buyPrice.text = reefProductInfo.price.IsoCurrencyCode+" "+reefProductInfo.price.LocalizedPrice;
        }

        ProductInfo subscriptionProductInfo = PurchaseManager.instance.getSubscriptionDetails();
        // The yearly price is shown as a monthly amount: 29.99 / 12 = 2.4991..., which n2 formats
        // as 2.50.
        decimal priceMonthly = subscriptionProductInfo.price.LocalizedPrice / 12;
        if ( tryGetShortIsoCurrencyCode( subscriptionProductInfo.price.IsoCurrencyCode , out shortIsoCurrencyCode ) ) {
            m_subscribePrice.text = shortIsoCurrencyCode + priceMonthly.ToString( "n2" );
        } else {
            m_subscribePrice.text = subscriptionProductInfo.price.IsoCurrencyCode + " " + priceMonthly.ToString( "n2" );
        }

        m_reefTitle.key = reef.reefName;
        Text labelText = m_reefTitle.GetComponent<Text>();
        // Uppercases whatever text the Text component holds after the key change.
        labelText.text = labelText.text.ToUpper();

        // Rounds the reef count down to a multiple of five: 23 becomes 4.6, then 4, then 20, shown
        // as "20" and "20+".
        int reefCount = ReefLoader.instance.ReefList.reefs.Count;
        float reefCount5 = reefCount / 5.0f;
        reefCount = ((int)reefCount5) * 5;
        m_reefCount_1.text = reefCount.ToString();
        m_reefCount_2.text = reefCount+"+";
    }


    private bool tryGetShortIsoCurrencyCode( string isoCurrencyCode , out string shortIsoCurrencyCode ) {
        // Matches case-insensitively; an unmatched code returns false and outputs the code itself.
        switch ( isoCurrencyCode.ToLower() ) {
            case "usd":
                shortIsoCurrencyCode = "$";
                return true;
            case "eur":
                shortIsoCurrencyCode = "€";
                return true;
        }
        shortIsoCurrencyCode = isoCurrencyCode;
        return false;

    }



    public void subscribe() {
        PurchaseManager.instance.BuyYearlySubscription();
    }
    public void buy() {
        PurchaseManager.instance.BuyReef(m_reefToBuy.reefID);
    }

    public void restorePurchases() {
        PurchaseManager.instance.RestorePurchases();
    }

}
