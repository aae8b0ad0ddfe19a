/*
 * Shows the dive camera's current speed and depth every frame, converted from SI units into the
 * user's chosen units. Each value is written identically to two Text components.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_DiveStats : MonoBehaviour {

	[SerializeField]
	private Text m_speedText;
	[SerializeField]
	private Text m_depthText;
	/// <summary>
	/// Filled in Awake from the first child of each serialized Text, so each of those Texts needs a
	/// child that has a Text component.
	/// </summary>
	private Text m_speedText_2;
	private Text m_depthText_2;

	private DivemodeCameraController m_divemodeCameraController;

	void Awake() {
		m_divemodeCameraController = OverviewReferences.refs.divemodeCameraController.GetComponent<DivemodeCameraController>();

		m_speedText_2 = m_speedText.transform.GetChild(0).GetComponent<Text>();
		m_depthText_2 = m_depthText.transform.GetChild(0).GetComponent<Text>();
	}
	
	void Start () {
		
	}
	
	void Update () {
		float currentDiveSpeed = m_divemodeCameraController.CurrentDiveSpeedInMetersPerSecond;
		float currentDiveDepth = m_divemodeCameraController.CurrentDiveDepthInMeters;

		float userSpeed = AppSettings.instance.Localization.UserSpeedUnit.FromSiUnits(currentDiveSpeed);
		// Speed goes through MathHelper.round with 0.2 before one-decimal formatting. Depth only
		// passes through the one-decimal format.
		userSpeed = MathHelper.round(userSpeed,0.2f);
		float userDepth = AppSettings.instance.Localization.UserDistanceUnit.FromSiUnits(currentDiveDepth);


		string speedString = "Speed: "+userSpeed.ToString("n1")+" "+AppSettings.instance.Localization.UserSpeedUnit.UnitSymbol;
		string depthString = "Depth: "+userDepth.ToString("n1")+" "+AppSettings.instance.Localization.UserDistanceUnit.UnitSymbol;

		m_speedText.text = speedString;
		m_depthText.text = depthString;

		m_speedText_2.text = speedString;
		m_depthText_2.text = depthString;
	}
}
