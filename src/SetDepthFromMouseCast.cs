/*
 * Shows the terrain depth under the pointer each frame. A ray from the main camera through the
 * pointer is cast against the DetailTerrain layer, and the hit point's height is converted to the
 * user's distance unit and formatted. The format's "<unit>" placeholder is replaced with the unit
 * symbol on enable and whenever OnDistanceUnitChanged fires.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class SetDepthFromMouseCast : MonoBehaviour {
	public Text m_label;
	public string m_labelFormat = "{0:f1}<unit>";
	public bool m_flipSign;

	string m_labelFormatUnit;
	int m_signMultiplier;

	void Awake() {
		if (m_label == null) {
			m_label = GetComponent<Text>();
		}
		m_label.text = string.Empty;

		// m_flipSign is read only here, e.g. true turns a hit at y = -12.5 into 12.5 before unit
		// conversion.
		m_signMultiplier = m_flipSign ? -1 : 1;
	}
		
	void Start () {
	}

	void OnEnable() {
		EventManager.instance.register<UnitUtil.DistanceUnit>("OnDistanceUnitChanged", OnDistanceUnitChanged);
		// Applied only when a unit is set; until then m_labelFormatUnit stays unset until the
		// event fires.
		if (AppSettings.instance.Localization.UserDistanceUnit != null) OnDistanceUnitChanged(AppSettings.instance.Localization.UserDistanceUnit);
	}

	void OnDisable() {
		EventManager.instance.unregister<UnitUtil.DistanceUnit>("OnDistanceUnitChanged", OnDistanceUnitChanged);
	}

	void OnDistanceUnitChanged(UnitUtil.DistanceUnit unit) {
		m_labelFormatUnit = m_labelFormat.Replace("<unit>", unit.UnitSymbol);
	}

	void Update() {
		Ray ray = MainCameraManager.instance.CurrentMainCamera.ScreenPointToRay(InputManager.instance.mousePosition);

		RaycastHit info;
		int terrainCullingMask = 1 << LayerMask.NameToLayer("DetailTerrain");
		if (Physics.Raycast(ray, out info, float.MaxValue, terrainCullingMask)) {
			// The default format prints one decimal followed by the unit symbol, e.g. 12.5 and the
			// symbol.
			m_label.text = string.Format(m_labelFormatUnit, AppSettings.instance.Localization.UserDistanceUnit.FromSiUnits(m_signMultiplier * info.point.y));
		} else {
			m_label.text = string.Empty;
		}
	}
}
