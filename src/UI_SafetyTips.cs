/*
 * Shows a tip in a text field, chosen by app state. The tip list and the chosen index are static,
 * so they persist across scenes and instances; Start builds the default list when none exists. In
 * the region state, Start picks a random tip and keeps its index for later states, and the login
 * state shows a fixed line instead. While the component is enabled, a loaded region scene can swap
 * in a special list or reset to the defaults, then rerun Start.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UI_SafetyTips : MonoBehaviour
{
    private class SafetyTipEntry
    {
        private Dictionary<SystemLanguage, string> m_localizedEntry = new Dictionary<SystemLanguage, string>();

        /// <summary>
        /// Dictionary.Add throws on a repeated language, so each array may list each language only
        /// once.
        /// </summary>
        public SafetyTipEntry(KeyValuePair<SystemLanguage, string>[] entries)
        {
            foreach (KeyValuePair<SystemLanguage, string> entry in entries)
            {
                m_localizedEntry.Add(entry.Key, entry.Value);
            }
        }

        /// <summary>
        /// An entry that lacks both the requested language and English throws KeyNotFoundException.
        /// </summary>
        public string getSafetyTip(SystemLanguage lang)
        {
            // The default tips only contain English, which stands in for a language without an entry.
            string tip;
            return m_localizedEntry.TryGetValue(lang, out tip) ? tip : m_localizedEntry[SystemLanguage.English];
        }
    }

    static private List<SafetyTipEntry> m_safetyTips;
    static int M_SAFETY_TIPS_INDEX = 0;
    [SerializeField]
    private Text m_safetyTipText;

    void OnEnable()
    {
        EventManager.instance.register<AppInfo.AppState>("onSceneLoaded", onSceneLoaded);
    }

    void OnDisable()
    {
        EventManager.instance.unregister<AppInfo.AppState>("onSceneLoaded", onSceneLoaded);
    }

    void Start()
    {
        // Builds the seven default English tips only when no list exists, including after a reset
        // to null.
        if (m_safetyTips == null)
        {
            m_safetyTips = new List<SafetyTipEntry>();
            m_safetyTips.Add(new SafetyTipEntry(new KeyValuePair<SystemLanguage, string>[]{ new KeyValuePair<SystemLanguage, string>(SystemLanguage.English, "Ascend no faster than 30 feet per minute - one foot every two seconds.") }));
            m_safetyTips.Add(new SafetyTipEntry(new KeyValuePair<SystemLanguage, string>[]{ new KeyValuePair<SystemLanguage, string>(SystemLanguage.English, "Make a safety stop at the end of dives.") }));
            m_safetyTips.Add(new SafetyTipEntry(new KeyValuePair<SystemLanguage, string>[]{ new KeyValuePair<SystemLanguage, string>(SystemLanguage.English, "Plan your dive to make sure you'll remain safe during your trip.") }));
            m_safetyTips.Add(new SafetyTipEntry(new KeyValuePair<SystemLanguage, string>[]{ new KeyValuePair<SystemLanguage, string>(SystemLanguage.English, "Never hold your breath when diving because doing so, may cause serious injuries.") }));
            m_safetyTips.Add(new SafetyTipEntry(new KeyValuePair<SystemLanguage, string>[]{ new KeyValuePair<SystemLanguage, string>(SystemLanguage.English, "The Rule of Thirds: one third of the air supply for the journey outward, another third for the journey back, and the last third as a safety reserve.") }));
            m_safetyTips.Add(new SafetyTipEntry(new KeyValuePair<SystemLanguage, string>[]{ new KeyValuePair<SystemLanguage, string>(SystemLanguage.English, "In a no-air emergency, depend on a redundant system or your buddy's octopus, or make an independent emergency ascent.") }));
            m_safetyTips.Add(new SafetyTipEntry(new KeyValuePair<SystemLanguage, string>[]{ new KeyValuePair<SystemLanguage, string>(SystemLanguage.English, "Do not destroy a dive site's integrity by removing artifacts.") }));
        }

        if (AppInfo.instance.appState == AppInfo.AppState.REGION)
        {
            // The int overload of Random.Range excludes the upper bound, so the index runs from 0
            // to Count - 1.
            M_SAFETY_TIPS_INDEX = Random.Range(0, m_safetyTips.Count);
            m_safetyTipText.text = m_safetyTips[M_SAFETY_TIPS_INDEX].getSafetyTip(AppSettings.instance.Localization.UserLanguage);
        }
        else if (AppInfo.instance.appState == AppInfo.AppState.LOGIN)
        {
            // The login state shows a fixed credit line instead of a tip.
            m_safetyTipText.text = "Created by Bluewater Studio";
        }
        else
        {
            m_safetyTipText.text = m_safetyTips[M_SAFETY_TIPS_INDEX].getSafetyTip(AppSettings.instance.Localization.UserLanguage);
        }
    }

    /// <summary>
    /// Acts only for a region scene from an asset bundle. The ID is the loaded scene name, or the
    /// custom app ID as a fallback; with neither set, nothing changes.
    /// </summary>
    void onSceneLoaded(AppInfo.AppState appState)
    {
        if (appState == AppInfo.AppState.REGION)
        {
            if (AppInfo.instance.regionSceneAssetBundle != null)
            {
                if (!string.IsNullOrEmpty(AppInfo.instance.currentLoadedRegionScene))
                {
                    applyRegionBasedSpecialCasesToSafetyTips(AppInfo.instance.currentLoadedRegionScene);
                }
                else if (!string.IsNullOrEmpty(AppInfo.instance.customAppId))
                {
                    applyRegionBasedSpecialCasesToSafetyTips(AppInfo.instance.customAppId);
                }
            }
        }
    }

    void applyRegionBasedSpecialCasesToSafetyTips(string regionID)
    {
        // The one matched ID gets a single welcome entry in English and German. Any other ID drops
        // the list so Start rebuilds the defaults, and both paths rerun Start to refresh the text.
        if (regionID == "AT_WOL000")
        {
            m_safetyTips = new List<SafetyTipEntry>();
            m_safetyTips.Add(new SafetyTipEntry(new KeyValuePair<SystemLanguage, string>[]{ new KeyValuePair<SystemLanguage, string>(SystemLanguage.English, "Willkommen im Ferienhort!"), new KeyValuePair<SystemLanguage, string>(SystemLanguage.German, "Willkommen im Ferienhort!") }));
            Start();
        }
        else
        {
            m_safetyTips = null;
            Start();
        }
    }
}
