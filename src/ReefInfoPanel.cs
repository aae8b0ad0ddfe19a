/*
 * Fills the reef title, excerpt, description and GPS fields from the current reef's localized
 * content when the panel is enabled, the scene finishes initializing, or the language changes. If
 * the scene is not initialized at enable time, the update waits for OnSceneInitialized. Enabling
 * and disabling also fire OnToggleReefInfoPanel with true or false.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReefInfoPanel : MonoBehaviour {
	public Text m_reefTitleField;
	public Text m_reefGpsField;
	public Text m_reefDescriptionField;
	public Text m_reefExcerptField;
	public HotspotList m_hotspotList;
	public TourList m_tourList;

	void OnDestroy() {
	}

	void OnEnable() {
		EventManager.instance.register<SystemLanguage>("onLanguageChange", onLanguageChange);

		if (SceneInitializer.instance.isSceneInitialized) {
			UpdateTextContent();
		} else {
			EventManager.instance.register("OnSceneInitialized", OnSceneInitialized);
		}
		EventManager.instance.fire("OnToggleReefInfoPanel", true);
	}

	void OnDisable() {
		EventManager.instance.unregister<SystemLanguage>("onLanguageChange", onLanguageChange);
		// Unregisters even when OnEnable took the branch that never registered for this event.
		EventManager.instance.unregister("OnSceneInitialized", OnSceneInitialized);
		EventManager.instance.fire("OnToggleReefInfoPanel", false);
	}

	void Start () {
		
	}

	
	void OnSceneInitialized() {
		UpdateTextContent();
	}

	// "current" language changed via the chinese/international switch
	public void onLanguageChange(SystemLanguage lang) {
		// UpdateTextContent gets its content from ReefInfo.GetLanguageContent, not from lang.
		UpdateTextContent();
	}

	public void UpdateTextContent() {
		Reef reef = ReefInfo.instance.m_reef;
		Reef.LanguageContent content = ReefInfo.GetLanguageContent();

		m_reefTitleField.text       = content.title;
		m_reefExcerptField.text     = content.excerpt;
		m_reefDescriptionField.text = content.description;
		// Every space in the degree-minute string becomes three for display.
		m_reefGpsField.text         = new GeoUtil.LatLon_DegMinSec(reef.lat, reef.lon, 0).toDegMinDecString().Replace(" ", "   ");
	}
}
