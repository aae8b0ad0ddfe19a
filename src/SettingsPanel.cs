using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Settings overlay. While enabled it fires OnToggleSettings true, and it fires false when
/// disabled, so listeners always see the pair.
/// </summary>
public class SettingsPanel : MonoBehaviour
{
    public Text m_appMetaInfo;

    void OnEnable()
    {
        // Registered in OnEnable and removed in OnDisable so a hidden panel never reacts to
        // language changes.
        EventManager.instance.register<SystemLanguage>("onLanguageChange", onLanguageChange);

        SetMetaInfoContent();
        UpdateTextContent();

        EventManager.instance.fire<bool>("OnToggleSettings", true);
    }

    void OnDisable()
    {
        EventManager.instance.unregister<SystemLanguage>("onLanguageChange", onLanguageChange);
        EventManager.instance.fire<bool>("OnToggleSettings", false);
    }

    // Use this for initialization
    void Start () {
        
    }

    /// <summary>
    /// called when button restart tutorial pressed 
    /// </summary>
    public void resetIntroductionToOverviewBegin()
    {
        // Closes the menu first so the tutorial starts without the settings menu over it.
        transform.GetComponentInParent<OverviewTabs>().m_menuToggle.isOn = false;
        
        PlayerPrefsDatabase.resetIntroductionState();

		// Runs after the stored state is reset, so the introduction restarts at OVERVIEW_BEGIN and
		// is not skipped as already seen.
		GameObject.FindObjectOfType<UI_Introduction>().changeIntroductionState(IntroductionState.Flags.OVERVIEW_BEGIN);
    }

    /// <summary>
    /// gets fired when language changed
    /// </summary>
    /// <param name="lang">the new language value</param>
    public void onLanguageChange(SystemLanguage lang)
    {
        UpdateTextContent();
    }

    #region private-functions
    /// <summary>
    /// updates all textfields on this panel
    /// </summary>
    public void UpdateTextContent()
    {
        
    }

    #endregion

    private string GetBuildTypeIdentifier()
    {
        return AppInfo.instance.BuildTypeIdentifier;
    }

    private void SetMetaInfoContent()
    {
        // With no text field assigned, the Android calls below are skipped.
        if (m_appMetaInfo == null) {
            return;
        }

        string flavorString = GetBuildTypeIdentifier();

        string versionString = Application.version;

        int versionCode = 0;

        // Reads versionCode from the Android PackageManager through JNI. This needs an Android
        // player, so elsewhere the code stays 0.
#if UNITY_ANDROID && !UNITY_EDITOR
        AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");

        AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
        
        AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");

        AndroidJavaObject packageName = currentActivity.Call<AndroidJavaObject>("getPackageName");

        AndroidJavaObject packageInfo = packageManager.Call<AndroidJavaObject>("getPackageInfo", packageName, 0);
        
        versionCode = packageInfo.Get<int>("versionCode");
#endif

        // The build number in brackets shows only in development builds, e.g. "1.4.2 (57)".
        // Release builds show only the flavor and version.
        if (Debug.isDebugBuild)
        {
            m_appMetaInfo.text = flavorString + versionString + " (" + versionCode + ")";
        }
        else
        {
            m_appMetaInfo.text = flavorString + versionString;
        }
    }

    public void Toggle()
    {
        this.gameObject.SetActive(!gameObject.activeSelf);
    }
}
