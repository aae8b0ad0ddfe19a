/*
 * Shows the current reef's title in the language carried by each onLanguageChange event. From
 * Awake until the first such event arrives while the component is enabled, the label stays empty.
 */
using UnityEngine;

public class SetDivesiteName : MonoBehaviour 
{
	public UnityEngine.UI.Text m_label;

	void OnEnable() {
		EventManager.instance.register<SystemLanguage>("onLanguageChange", onLanguageChange);
	}

	void OnDisable() {
		EventManager.instance.unregister<SystemLanguage>("onLanguageChange", onLanguageChange);
	}

	// "current" language changed via the chinese/international switch
	public void onLanguageChange(SystemLanguage lang) {
		Reef.LanguageContent content = ReefDataUtil.GetLanguageContent(ReefInfo.instance.m_reef.languages, Localization.GetLanguageId(lang));
		m_label.text = content.title;
	}

	void Awake() {
		if (m_label == null) {
			m_label = GetComponent<UnityEngine.UI.Text>();
		}
		m_label.text = string.Empty;
	}

	void Start () {
	
	}

}
