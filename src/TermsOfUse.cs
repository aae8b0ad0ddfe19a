/*
 * Shows the terms-of-use text for the user's language, with the app name filled in. It fires
 * OnToggleTermsOfUse with true when enabled and false when disabled, and refreshes the text on
 * language change.
 */
using UnityEngine;
using UnityEngine.UI;

public class TermsOfUse : MonoBehaviour
{
    public Text m_text;

    public string m_localizationKey = "terms_of_use";

	// Use this for initialization
	void Start ()
    {
	}

    void OnEnable()
    {
        UpdateTextContent();
        // The text is written before the event fires, so listeners see the panel already filled.
        EventManager.instance.fire<bool>("OnToggleTermsOfUse", true);
        EventManager.instance.register<SystemLanguage>("onLanguageChange", onLanguageChange);
    }

    void OnSceneInitialized()
    {
        UpdateTextContent();
    }

    void OnDisable()
    {
        EventManager.instance.fire<bool>("OnToggleTermsOfUse", false);
        EventManager.instance.unregister<SystemLanguage>("onLanguageChange", onLanguageChange);
        EventManager.instance.unregister("OnSceneInitialized", OnSceneInitialized);
    }

    public void onLanguageChange(SystemLanguage lang)
    {
        UpdateTextContent();
    }
    
    public void UpdateTextContent()
    {
        string tosContent = LocalizationManager.instance.GetTranslation(AppSettings.instance.Localization.UserLanguage, m_localizationKey);
        // Every occurrence of the placeholder is replaced.
        tosContent = tosContent.Replace("$(AppName)", AppInfo.instance.FullAppName);
        m_text.text = tosContent;
    }

    public void ShowTermsOfUse()
    {
        // Activating the object runs OnEnable, which refreshes the text and fires the toggle
        // event.
        gameObject.SetActive(true);
    }

    public void HideTermsOfUse()
    {
        // Deactivating runs OnDisable, which fires the toggle event with false.
        gameObject.SetActive(false);
    }
}
