/*
 * Dive-mode controls: a tutorial overlay is shown at start and hidden on any frame that has a
 * touch. Handlers return to overview mode, switch the dive light, and broadcast the chosen speed
 * mode as "OnToggleSpeedmode".
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_DivemodeController : MonoBehaviour {

	
	[SerializeField]
	private Toggle m_lightToggle;

	[SerializeField]
	private Toggle[] m_speedmodeToggles;

	[SerializeField]
	private GameObject m_tutorialGO;

	public Toggle lightToggle{
		get{
			return m_lightToggle;
		}

	}

	void Start () {
		showDiveModeTutorial();
	}
	
	void Update () {

		if(Input.touchCount > 0){
			m_tutorialGO.SetActive(false);
		}
		
	}

	public void showDiveModeTutorial(){
		m_tutorialGO.SetActive(true);
	}

	public void onSwitchToOverviewmode(){
		OverviewReferences.refs.UI_OverviewController.onToggleDivemode(false);
	}

	public void onToggleDivemodeLight(bool isDivemodeLightOn){
		OverviewReferences.refs.divemodeLight.SetActive(isDivemodeLightOn);
	}

	public void onToggleSpeedmode(int speedmode){
	  EventManager.instance.fire<int>("OnToggleSpeedmode",speedmode);	
	}

	public void updateSpeedmodeToggleGroup(int selectedIdx){
		// selectedIdx must be a valid index into m_speedmodeToggles; only that toggle is set on
		// here.
		m_speedmodeToggles[selectedIdx].isOn = true;
	}
}
