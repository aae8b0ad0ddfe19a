/*
 * Fires OnToggleFAQ with true when the panel's GameObject is enabled and false when it is
 * disabled.
 */
using UnityEngine;

public class FAQPanel : MonoBehaviour{
	void OnEnable() {
		EventManager.instance.fire("OnToggleFAQ", true);
	}

	void OnDisable () {
		EventManager.instance.fire("OnToggleFAQ", false);
		
	}
}
