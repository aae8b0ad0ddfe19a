/*
 * Fills a dropdown with the app's available languages, each shown by its own translated name, and
 * keeps the dropdown and the user language in step. Picking an entry sets the user language. An
 * "onLanguageChange" event moves the dropdown to that language unless it is already the current
 * one. Start builds the options and then selects the user language.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_LanguageSelector : MonoBehaviour
{
    private Dropdown m_dropdown;
    private SystemLanguage m_currentLanguage;

    private void OnEnable()
    {
        EventManager.instance.register<SystemLanguage>("onLanguageChange", onLanguageChange);
    }

    private void OnDisable()
    {
        EventManager.instance.unregister<SystemLanguage>("onLanguageChange", onLanguageChange);
    }

    private void onLanguageChange(SystemLanguage lang)
    {
        if (lang != m_currentLanguage)
        {
            // Options were added in list order, so the list index is also the dropdown index;
            // FindIndex returns -1 if the language is not in the list.
            m_dropdown.value = AppSettings.instance.Localization.AvailableLanguages.FindIndex(l => l == lang);
        }
    }

    private void Start()
    {
        m_dropdown = GetComponent<Dropdown>();
        m_dropdown.onValueChanged.AddListener(OnLanguageSelected);
        m_dropdown.options.Clear();
        foreach (var language in AppSettings.instance.Localization.AvailableLanguages)
        {
            m_dropdown.options.Add(new Dropdown.OptionData(GetTranslation(language)));
        }
        // The caption shows the new option even when the value below stays the same.
        m_dropdown.RefreshShownValue();

        // Goes through the same path as the event, so the dropdown opens on the user's language.
        onLanguageChange(AppSettings.instance.Localization.UserLanguage);
    }

    private void OnLanguageSelected(int index)
    {
        // Stored before the user language is changed, so a later onLanguageChange for the same
        // language leaves the dropdown alone.
        m_currentLanguage = AppSettings.instance.Localization.AvailableLanguages[index];
        AppSettings.instance.Localization.UserLanguage = m_currentLanguage;
    }

    private string GetTranslation(SystemLanguage lang)
    {
        // Looks up the "this_language" key in the given language, giving each option its own
        // native name.
        return LocalizationManager.instance.GetTranslation(lang, "this_language");
    }
}
