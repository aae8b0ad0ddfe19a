/*
 * Drives the region map's menu overlay. It opens and closes the menu sub-panels, passes the
 * restore, unregister and download buttons on to other components, and decides when the back
 * button is shown. That decision is made once, when the reef list UI reports it is initialized, or
 * at enable if the app has already finished initializing, and the result is stored in
 * m_backButtonEnableStatus. After that, filter-menu and reef-info-screen events hide the back
 * button while either overlay is open and restore the stored status once both are closed. Start
 * hides the restore button, and also the download and unregister buttons when the app has no LOGIN
 * scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_MenuRegionMap : MonoBehaviour
{

    [SerializeField]
    private GameObject m_menuMenuGO = null;
    [SerializeField]
    private GameObject m_settingsPanel = null;
    [SerializeField]
    private GameObject m_otherAppsPanel = null;
    [SerializeField]
    private GameObject m_faqPanel = null;
    [SerializeField]
    private GameObject m_restorePurchaseButtonGO = null;
    [SerializeField]
    private GameObject m_backButtonGO = null;
    [SerializeField]
    private GameObject m_downloadAllContentButtonGO = null;
    [SerializeField]
    private GameObject m_unregisterDeviceButtonGO = null;

    /// <summary>
    /// The two overlays are tracked separately, so closing one of them never shows the back button
    /// while the other is still open.
    /// </summary>
    private bool m_isFilterMenuOn = false;
    private bool m_isInfoScreenOn = false;
    /// <summary>
    /// Back button visibility as decided at initialization; the overlay handlers show the button
    /// again only if this is true.
    /// </summary>
    private bool m_backButtonEnableStatus;


    private void Awake() {

    }

    private void OnEnable() {

        // Kept hidden until onReefListUIInitialized has worked out whether it should appear.
        if ( m_backButtonGO != null ) {
            m_backButtonGO.SetActive( false );
        }

        EventManager.instance.register( "OnReefListUIInitialized" , onReefListUIInitialized );
        EventManager.instance.register<bool>( "onToggleFilterMenu" , onToggleFilterMenu );

        EventManager.instance.register<UI_ReeflistElement>( "OnShowReefInfoScreen" , onShowReefInfoScreen );
        EventManager.instance.register( "On_REALLY_HideReefInfoScreen" , onHideReefInfoScreen );

        // Covers the case where initialization finished before this component registered for the
        // event, so the handler runs directly.
        if ( AppInitializer.instance.IsInitialized ) {
            onReefListUIInitialized();
        }

    }
    private void OnDisable() {

        EventManager.instance.unregister( "OnReefListUIInitialized" , onReefListUIInitialized );
        EventManager.instance.unregister<bool>( "onToggleFilterMenu" , onToggleFilterMenu );

        EventManager.instance.unregister<UI_ReeflistElement>( "OnShowReefInfoScreen" , onShowReefInfoScreen );
        EventManager.instance.unregister( "On_REALLY_HideReefInfoScreen" , onHideReefInfoScreen );
    }


    private void onReefListUIInitialized() {
        Debug.Log( (m_backButtonGO != null) + " " + (ReefLoader.instance.RegionList != null) + " " + (!AppInfo.instance.is_specific_region_loaded_instantly) );
        // Base rule: with a region list loaded and no specific region loaded straight away, the
        // button shows unless the reef list is processed as a region bundle.
        if ( m_backButtonGO != null && ReefLoader.instance.RegionList != null && !AppInfo.instance.is_specific_region_loaded_instantly ) {
            if ( RegionMapReferences.instance.refs.UI_reeflistController.processAsRegionBundle ) {
                m_backButtonGO.SetActive( false );
            }
            else {
                m_backButtonGO.SetActive( true );
            }
        }
        // Checked after the base rule so it overrides it, and the preview-scene check below
        // overrides both. For example, arriving from the preview scene with a custom app id still
        // shows the button.
        if ( m_backButtonGO != null && !string.IsNullOrEmpty( AppInfo.instance.customAppId ) ) {
            m_backButtonGO.SetActive( false );
        }
        if ( m_backButtonGO != null && AppInfo.instance.loadedSceneFromPreviewScene ) {
            m_backButtonGO.SetActive( true );
        }
        if ( m_backButtonGO != null ) {
            // Snapshot taken after every rule has applied, so the overlay handlers can restore
            // exactly this state.
            m_backButtonEnableStatus = m_backButtonGO.activeSelf;
        }
        // Unregisters itself, so the visibility decision runs only once per registration.
        EventManager.instance.unregister( "OnReefListUIInitialized" , onReefListUIInitialized );
    }


    private void Start() {
        if ( m_restorePurchaseButtonGO != null ) {
            m_restorePurchaseButtonGO.SetActive( false );
        }

        if ( !AppInfo.instance.hasScene( AppInfo.AppState.LOGIN ) ) {
            if ( m_downloadAllContentButtonGO != null ) {
                m_downloadAllContentButtonGO.SetActive( false );
            }
            if ( m_unregisterDeviceButtonGO != null ) {
                m_unregisterDeviceButtonGO.SetActive( false );
            }
        }
    }


    public void onBackPressed() {
        RegionMapReferences.instance.refs.UI_loadingScreenCanvas.enabled = true;
        AppInfo.instance.LoadScene( AppInfo.AppState.REGION );
    }


    public void toggleMenuMenu( bool isOn ) {

        EventManager.instance.fire( "OnToggleRegionMapMenu" , isOn );

        m_menuMenuGO.SetActive( isOn );
    }
    public void toggleSettingsPanel( bool isOn ) {
        m_settingsPanel.SetActive( isOn );
    }
    public void toggleOtherAppsPanel( bool isOn ) {
        m_otherAppsPanel.SetActive( isOn );
    }
    public void toggleFAQPanel( bool isOn ) {
        m_faqPanel.SetActive( isOn );
    }
    public void restorePurchases() {
        RegionMapReferences.instance.refs.UI_payment.restorePurchases();
    }

    public void unregisterCurrentDevice() {
        UI_LoginScreen.unregisterDevice();
    }

    public void downloadContentForOfflineUsage() {
        UI_LoginScreen.DOWNLOAD_ALL_CONTENT_INSTANTLY();
    }




    private void onToggleFilterMenu( bool isOn ) {
        m_isFilterMenuOn = isOn;

        // Shown only when neither overlay is open and initialization allowed it. For example,
        // closing the filter while the info screen is still open keeps the button hidden.
        bool enabled_ = !m_isFilterMenuOn && !m_isInfoScreenOn && m_backButtonEnableStatus;
        if ( m_backButtonGO != null ) {
            m_backButtonGO.SetActive( enabled_ );
        }
    }

    private void onShowReefInfoScreen( UI_ReeflistElement elem ) {
        // Set before hiding the button, so a filter toggle arriving meanwhile keeps it hidden.
        m_isInfoScreenOn = true;
        if ( m_backButtonGO != null ) {
            m_backButtonGO.SetActive( false );
        }
    }
    private void onHideReefInfoScreen() {
        m_isInfoScreenOn = false;

        bool enabled_ = !m_isFilterMenuOn && !m_isInfoScreenOn && m_backButtonEnableStatus;
        if ( m_backButtonGO != null ) {
            m_backButtonGO.SetActive( enabled_ );
        }
    }

}
