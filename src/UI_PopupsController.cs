using UnityEngine;
using UnityEngine.UI;

public class UI_PopupsController : MonoBehaviour {

    [SerializeField]
    private GameObject m_exitPopup = null;
    [SerializeField]
    private GameObject m_paymentFailedOfflinePopup = null;
    [SerializeField]
    private GameObject m_paymentSubscriptionExpiredPopup = null;
    [SerializeField]
    private GameObject m_paymentReefIdNotAvialable = null;

    [SerializeField]
    private GameObject m_errorMsgPopup = null;
    [SerializeField]
    private Text m_errorText = null;

    [SerializeField]
    private GameObject m_updateApp = null;

    [SerializeField]
    private GameObject m_reefCouldNotBeLoaded = null;

    private System.Action m_closePopupActionFunc;


    private void Awake() {

    }
    private void OnEnable() {
        EventManager.instance.register<string>( "OnSubscriptionExpired" , onSubscriptionExpired );
    }
    private void OnDisable() {
        EventManager.instance.unregister<string>( "OnSubscriptionExpired" , onSubscriptionExpired );
    }
    private void Start() {

    }

    private void Update() {
        if ( AppInfo.instance.appState == AppInfo.AppState.OVERVIEW ) {
            if ( MainCameraManager.instance.cameraState != MainCameraManager.State.DIVEMODE) {
                bool openedJustNow = false;// we want to prevent opening and closing a popup at the same time in the same frame
                if ( Input.GetKeyDown( KeyCode.Escape ) && !OverviewReferences.refs.overviewTabs.m_menuToggle.isOn && !m_exitPopup.activeSelf ) {
                    m_exitPopup.SetActive( true );
                    openedJustNow = true;
                }
                if ( Input.GetKeyDown( KeyCode.Escape ) && m_exitPopup.activeSelf && !openedJustNow ) {
                    m_exitPopup.SetActive( false );
                }
            }
        } else {
            bool openedJustNow = false;// we want to prevent opening and closing a popup at the same time in the same frame
            if ( Input.GetKeyDown( KeyCode.Escape ) && !m_exitPopup.activeSelf ) {
                m_exitPopup.SetActive( true );
                openedJustNow = true;
            }
            if ( Input.GetKeyDown( KeyCode.Escape ) && m_exitPopup.activeSelf && !openedJustNow ) {
                m_exitPopup.SetActive( false );
            }
        }
    }


    private void onSubscriptionExpired( string subscriptionProductID ) {
        showPaymentSubscriptionExpiredPopup();
    }

    public void showPaymentSubscriptionExpiredPopup() {
        m_paymentSubscriptionExpiredPopup.SetActive( true );
    }


    public void closeThisPopup( GameObject popupGO ) {
        if ( m_closePopupActionFunc != null ) {
            m_closePopupActionFunc();
            m_closePopupActionFunc = null;
        }
        popupGO.SetActive( false );
    }

    public void showPaymentFailedOfflinePopup() {
        m_paymentFailedOfflinePopup.SetActive( true );
    }
    public void showPaymentReefIdNotAvailablePopup() {
        m_paymentReefIdNotAvialable.SetActive( true );
    }

    public void showReefCouldNotBeLoadedPopup( SceneInitializer.LoadingFailureReason failureReason ) {
        m_reefCouldNotBeLoaded.SetActive( true );
    }

    public void showUpdateAppPopup() {
        m_updateApp.SetActive( true );
    }

    public void showErrorMsgPopup( string errorMsg , System.Action closePopupActionFunc = null ) {
        m_closePopupActionFunc = closePopupActionFunc;
        m_errorText.text = errorMsg.ToUpper();
        m_errorMsgPopup.SetActive( true );
    }

    public void updateApp() {
        closeThisPopup( m_updateApp );
        string thisAppUrl = AppInitializer.instance.thisAppUrlWin;
#if !UNITY_EDITOR
        thisAppUrl = AppInitializer.instance.thisAppUrlAndroid;
#endif
        Application.OpenURL( thisAppUrl );
    }
    public void quitApp() {
        Application.Quit();
    }
}
