/*
 * Base for panels that list reef items: a subclass fills its list in UpdateTextContent. That runs
 * once the scene is initialized, directly from OnEnable if it already is, and again on every
 * language change.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class ReefItemList : MonoBehaviour
{
    /// <summary>
    /// prefab of some ui elemnt for every object in this list
    /// </summary>
    public GameObject m_listItem;

    /// <summary>
    /// updates main info text and gets information from reefInfo.cs
    /// </summary>
    public abstract void UpdateTextContent(ReefInfo reefInfo, string languageCode);

    protected virtual void Start()
    {

    }

    protected virtual void OnEnable()
    {
        EventManager.instance.register<SystemLanguage>("onLanguageChange", OnLanguageChange);

        if(SceneInitializer.instance.isSceneInitialized)
        {
            OnSceneInitialized();
        }
        else
        {
            // If the scene is not ready yet, the fill waits for this event; OnDisable removes the
            // handler whether or not it was added.
            EventManager.instance.register("OnSceneInitialized", OnSceneInitialized);
        }
    }

    protected virtual void OnDisable()
    {
        EventManager.instance.unregister("OnSceneInitialized", OnSceneInitialized);
        EventManager.instance.unregister<SystemLanguage>("onLanguageChange", OnLanguageChange);
    }

    protected void OnLanguageChange(SystemLanguage lang)
    {
        // Uses the language passed with the event, while the scene-initialized path reads the
        // user's stored language.
        UpdateTextContent(ReefInfo.instance, Localization.GetLanguageId(lang));
    }

    protected void OnSceneInitialized()
    {
        UpdateTextContent(ReefInfo.instance, AppSettings.instance.Localization.UserLanguageId);
    }
}
