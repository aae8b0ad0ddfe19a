/*
 * Fills a dive-site header with the reef's localized name, an optional localized region and its
 * GPS position once the scene reports that it is initialized. Awake blanks the labels and hides
 * the separator, so nothing stale shows before the event arrives. The handler then points the text
 * localizers at keys built from the reef id. forceUpdate reruns the same handler on demand.
 */
using UnityEngine;
using UnityEngine.UI;

public class DivesiteInfoGroup : MonoBehaviour {

	public Text m_divesiteNameLabel;
	public Text m_regionNameLabel;
	public Text m_separator;
	public Text m_gpsLabel;

	TextLocalizer m_divesiteNameLabelTextLocalizer;
	TextLocalizer m_regionNameLabelTextLocalizer;

	void OnEnable() {
		EventManager.instance.register("OnSceneInitialized", OnSceneInitialized);
	}

	void OnDisable() {
		EventManager.instance.unregister("OnSceneInitialized", OnSceneInitialized);
	}

	void Awake () {
		m_gpsLabel.text = string.Empty;
		m_divesiteNameLabel.text = string.Empty;
		if (m_regionNameLabel != null) {
			m_regionNameLabel.text = string.Empty;
			m_regionNameLabelTextLocalizer = m_regionNameLabel.GetComponent<TextLocalizer>();
		}
		if (m_separator != null) {
			m_separator.gameObject.SetActive(false);
		}

		m_divesiteNameLabelTextLocalizer = m_divesiteNameLabel.GetComponent<TextLocalizer>();
		// The name localizer is set up here, before OnSceneInitialized assigns its key.
		m_divesiteNameLabelTextLocalizer.initExternally();
	}

	void Start () {
	}

	void OnSceneInitialized() {
		Reef reef = ReefInfo.instance.m_reef;

		// Keys are the reef id plus a suffix, e.g. id "abc" gives "abc_title". When that key is
		// missing, the reef's own language table is registered first so the lookup can succeed.
		string title_key = reef.id + "_title";
		if (!LocalizationManager.instance.containsKey(title_key)) {
			LocalizationManager.instance.addLanguage(reef.id, reef.languages);
		}
		m_divesiteNameLabelTextLocalizer.key = title_key;

		// if no region title is translated, dont display the label
		if (m_regionNameLabelTextLocalizer != null && LocalizationManager.instance.containsKey(reef.id + "_region")) {
			m_regionNameLabelTextLocalizer.key = reef.id + "_region";
		}

		// Each space is doubled and a space is added after each degree and minute mark, which
		// widens the degree-minute string for display.
		m_gpsLabel.text = new GeoUtil.LatLon_DegMinSec(reef.lat, reef.lon, 0).toDegMinDecString().Replace(" ", "  ").Replace("°", "° ").Replace("'", "' ");
	}

	public void forceUpdate() {
		OnSceneInitialized();
	}
}
