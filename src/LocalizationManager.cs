/*
 * Keeps a single persistent instance that wraps a LocalizationKeys asset, looking texts up either
 * in the user's language from AppSettings or in a given language. Reef list entries become four
 * keys per reef, the key plus _title, _description, _excerpt and _region, each holding one text
 * per language and added to the asset at run time. Language codes are mapped onto SystemLanguage
 * values before storage, so only codes the mapping knows get separate entries.
 */
using System.Collections.Generic;
using UnityEngine;

public class LocalizationManager : MonoBehaviour
{

    #region Singleton Pattern

    public static LocalizationManager instance
	{
		get
		{
            return SingletonBehaviour<LocalizationManager>.instance;
		}
	}

    // Awake is called when the script instance is being loaded.
    void Awake()
    {
        // A copy that is not the registered instance destroys itself; only the kept instance
        // survives scene loads and calls Init on the asset.
        if (SingletonBehaviour<LocalizationManager>.instance != this)
        {
            Destroy(gameObject);
            return;
        }

        SingletonBehaviour<LocalizationManager>.instance = this;
        DontDestroyOnLoad(this.gameObject);
        m_localizationAsset.Init();
    }
    #endregion

    public LocalizationKeys m_localizationAsset;

    public string getLocalizedText(string key)
    {
        // The key itself is the fallback: if the lookup throws, the exception is logged and the
        // raw key is returned instead of a translation.
        string result = key;
        try
        {
            result = m_localizationAsset.Get(AppSettings.instance.Localization.UserLanguage, key);
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
            return result;
        }
        return result;
    }

    public void addLanguage(string key, Dictionary<SystemLanguage, string> values)
    {
        m_localizationAsset.addLanguageDynamically(key, values);
    }

    public void addLanguage(string key, List<Reef.LanguageContent> languages)
    {
        string key_title = key + "_title";
        string key_description = key + "_description";
        string key_excerpt = key + "_excerpt";
        string key_region = key + "_region";

        Dictionary<SystemLanguage, string> titles = new Dictionary<SystemLanguage, string>();
        Dictionary<SystemLanguage, string> descriptions = new Dictionary<SystemLanguage, string>();
        Dictionary<SystemLanguage, string> excerpts = new Dictionary<SystemLanguage, string>();
        Dictionary<SystemLanguage, string> localized_regions = new Dictionary<SystemLanguage, string>();

        for (int i = 0; i < languages.Count; i++)
        {
            // The mapping yields only English or German, so each dictionary holds at most two
            // entries; a second German entry is skipped, so the first one wins, while a later en
            // entry replaces an earlier one.
            SystemLanguage language = getSystemLanguageFromReeflistLanguageCode(languages[i].code);

            // Unknown codes map to English: such an entry fills the English texts only while no
            // other entry has, and an "en" entry takes them over.
            if (titles.ContainsKey(language) && languages[i].code.ToLower() != "en")
                continue;
            titles[language] = languages[i].title;
            descriptions[language] = languages[i].description;
            excerpts[language] = languages[i].excerpt;

            string regionString = string.Empty;
            if (languages[i].region != null && languages[i].region.Length > 0)
            {
                // Several regions render as the first one in bold followed by the rest: A, B, C
                // gives <b>A, </b>B, C once the trailing separator is cut.
                regionString = regionString + "<b>" + languages[i].region[0] + ", </b>";
                for (int j = 1; j < languages[i].region.Length; j++)
                {
                    regionString = regionString + languages[i].region[j] + ", ";
                }
                // Remove the last tailing ", "
                if (languages[i].region.Length > 1)
                {
                    regionString = regionString.Substring(0, regionString.Length - 2);
                }
                else
                {
                    // With one region, the ", " closing the bold tag is removed, giving "<b>A</b>".
                    regionString = regionString.Replace(", </b>", "</b>");
                }
            }

            // Entries without regions store an empty string, so the region key still exists for
            // that language.
            localized_regions[language] = regionString;
        }
        addLanguage(key_title, titles);
        addLanguage(key_description, descriptions);
        addLanguage(key_excerpt, excerpts);
        addLanguage(key_region, localized_regions);
    }

    public bool containsKey(string key)
    {
        return m_localizationAsset.containsKey(key);
    }

    public SystemLanguage getSystemLanguageFromReeflistLanguageCode(string code)
    {
        // Matching ignores case, so EN and De map the same as en and de.
        code = code.ToLower();
        switch (code)
        {
            case "en": return SystemLanguage.English;
            case "de": return SystemLanguage.German;
            default: return SystemLanguage.English;
        }
    }

    public string GetTranslation(SystemLanguage language, string localizationKey)
    {
        return m_localizationAsset.Get(language, localizationKey);
    }

}
