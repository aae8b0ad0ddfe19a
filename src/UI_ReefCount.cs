/*
 * Shows the reef list controller's element count in brackets, so 12 becomes "[12]". The count is
 * read on enable, then kept up to date from OnReefElementsCountChanged events until disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_ReefCount : MonoBehaviour {

    private Text m_text;

    private void Awake() {
        m_text = GetComponent<Text>();
    }
    private void OnEnable() {
        onReefElementsCountChanged( RegionMapReferences.instance.refs.UI_reeflistController.reefElementsCount );
        EventManager.instance.register<int>( "OnReefElementsCountChanged" , onReefElementsCountChanged );
    }
    private void OnDisable() {
        EventManager.instance.unregister<int>( "OnReefElementsCountChanged" , onReefElementsCountChanged );
    }
    private void Start () {
	
	}
	
    private void onReefElementsCountChanged( int count ) {
        m_text.text = "["+count+"]";
    }
}
