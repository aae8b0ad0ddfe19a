/*
 * Keeps a UI Text showing the localized string for its key. The text is refreshed on enable, on
 * every key change, and on each "onLanguageChange" event while enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextLocalizer : MonoBehaviour {

	[SerializeField]
	private string m_key; 
  
	private Text m_text;
	public string key{
		get{
			return m_key;
		}
		set{
			m_key = value;
			updateLocalizedText();
		}
	}

	void Awake(){
		m_text = GetComponent<Text>();

		// With no key set in the inspector, the Text's own content becomes the key.
		if(string.IsNullOrEmpty(m_key)){
			m_key = m_text.text;
		}
	}

	void OnEnable(){
		updateLocalizedText();
		EventManager.instance.register<SystemLanguage>("onLanguageChange",onLanguageChange);
	}

	void OnDisable(){
		EventManager.instance.unregister<SystemLanguage>("onLanguageChange",onLanguageChange);
	}

	void Start () {
		
	}

	private void onLanguageChange(SystemLanguage lang){
		updateLocalizedText();
	}

	private void updateLocalizedText(){
		m_text.text = LocalizationManager.instance.getLocalizedText(m_key);
	}

	/// <summary>
	/// Sets up and refreshes immediately; calling Awake again keeps the key already set.
	/// </summary>
	public void initExternally(){
		Awake();
		updateLocalizedText();
	}
}
