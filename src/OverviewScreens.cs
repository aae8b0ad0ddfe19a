using UnityEngine;

public class OverviewScreens : MonoBehaviour {
	public GameObject[] m_panels;

	void Start () {
	
	}

	void Awake() {
		// to make inspector view of shown windows easier
		foreach (GameObject panel in m_panels) {
			if (panel == null)
				continue;
			// Each panel is switched on and straight off, so it runs its activation once and then
			// starts hidden.
			panel.SetActive(true);
			panel.SetActive(false);
		}
	}
}
