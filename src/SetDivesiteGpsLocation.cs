/*
 * Shows the current reef's position as a degree-minute string once the scene is initialized. Awake
 * first blanks the label, taking the Text on the same object if none is assigned.
 */
using UnityEngine;

public class SetDivesiteGpsLocation : MonoBehaviour 
{
	public UnityEngine.UI.Text m_label;

	void OnEnable() {
		EventManager.instance.register("OnSceneInitialized", OnSceneInitialized);
	}

	void OnDisable() {
		EventManager.instance.unregister("OnSceneInitialized", OnSceneInitialized);
	}

	void OnSceneInitialized() {
		m_label.text = new GeoUtil.LatLon_DegMinSec(ReefInfo.instance.m_reef.lat, ReefInfo.instance.m_reef.lon, 0).toDegMinDecString();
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
