/*
 * 3D hotspot with a text-mesh label and a textured image that snaps onto the detail terrain and
 * opens a picture gallery when tapped. Snapping happens on OnSceneInitialized, or in OnEnable if
 * the scene is already initialized, and m_snapped keeps OnEnable from repeating it. A tap is
 * tracked across OnMouseDown, Update and OnMouseUp: a press starts tracking, drag or orbit
 * movement beyond a screen-relative tolerance cancels it, and release fires the click. Language
 * changes relabel the hotspot from its own data.
 */
using UnityEngine;
using UnityEngine.UI;

public class Hotspot2 : MonoBehaviour {
	const int m_maxLabelDistance = 62500; // = 250^2

	public RectTransform m_labelPivotTransform;
	public RectTransform m_labelTransform;
	public TextMesh m_label;
	public MeshRenderer m_image;

	Transform m_transform;

	public string m_hotspotId;
	public Reef.Hotspot m_hotspotData;
	Vector3 m_lastMousePosition;
	float m_deltaMovement;
	bool m_isValidClick;
	bool m_mouseDown;
	bool m_snapped;

	const int m_clickMoveTolerance = 15; // m_clickMoveTolerance = 15 means 15 / 600 * screen height which corresponds to 45 pixels at a 1800 pixel height high resolution

	void Awake() {
		m_transform = GetComponent<Transform>();

		// to allow changing the mipmap bias at render time, the material needs to be cloned
		m_image.material = new Material(m_image.material);

		if (m_label == null) {
			m_label = m_transform.Find("Label").GetComponent<TextMesh>();
		}
	}

	void OnEnable() {
		EventManager.instance.register("OnSceneInitialized", OnSceneInitialized);
		EventManager.instance.register<SystemLanguage>("onLanguageChange", OnLanguageChange);
		// A hotspot shown only after the scene is initialized (when its thumbnail arrives) snaps then.
		if (SceneInitializer.instance.isSceneInitialized && !m_snapped) OnSceneInitialized();
	}
	void OnDisable() {
		EventManager.instance.unregister("OnSceneInitialized", OnSceneInitialized);
		EventManager.instance.unregister<SystemLanguage>("onLanguageChange", OnLanguageChange);
	}

	void OnSceneInitialized() {
		// Unregistering right away means a later firing of the event does not move the hotspot
		// again while it stays enabled.
		EventManager.instance.unregister("OnSceneInitialized", OnSceneInitialized);
		m_snapped = true;

		// raycast down to get height where there is terrain
		float SEARCH_RANGE = m_image.bounds.size.z;
		Ray ray = new Ray(m_transform.position + (Vector3.up * SEARCH_RANGE / 2f), Vector3.down);
		RaycastHit hit;
		// Only colliders on the DetailTerrain layer count; without a hit the position is left
		// unchanged.
		int terrainCullingMask = 1 << LayerMask.NameToLayer("DetailTerrain");
		if (Physics.Raycast(ray, out hit, SEARCH_RANGE, terrainCullingMask)) {
			m_transform.position = hit.point;
		}
	}

	void Start() {
		// adjust pivot
		m_labelPivotTransform.pivot = new Vector2(
			-m_labelPivotTransform.localPosition.x * m_labelPivotTransform.localScale.x * 0.5f,
			-m_labelPivotTransform.localPosition.y * m_labelPivotTransform.localScale.y + m_labelPivotTransform.pivot.y);
		// This must follow the pivot assignment above, which reads the local offset and scale; the
		// offset now lives in the pivot, so it is cleared.
		m_labelPivotTransform.localPosition = Vector3.zero;
	}

	public void Init(Reef.Hotspot hotspotData, string hotspotId) {
		m_hotspotData = hotspotData;
		m_hotspotId = hotspotId;
	}

	public void SetLabel(string labelText) {
		// Labels are always shown in upper case.
		m_label.text = labelText.ToUpper();
	}

	public void SetImage(Texture2D image) {
		m_image.material.mainTexture= image;
		// The shader receives height over width, e.g. a 512x256 texture gives 0.5.
		m_image.material.SetFloat("_AspectRatio", (float)image.height/(float)image.width);
	}

	void HotspotClicked() {		
		EventManager.instance.fire("OnHotspot3dClicked", this);
		// The title comes from the user's language, or is empty when the hotspot has no content
		// for it; the gallery opens at picture index 0.
		Reef.LanguageContent content = ReefDataUtil.GetLanguageContent(m_hotspotData.languages, AppSettings.instance.Localization.UserLanguageId);
		string title = content != null ? content.title : string.Empty;
		OverviewReferences.refs.UI_Gallery.showGallery(m_hotspotData.pictures, title, 0, false);
	}

	void OnMouseDown() {
		// Presses are ignored in dive mode and while more than one touch is active.
		if (MainCameraManager.instance.cameraState != MainCameraManager.State.DIVEMODE && Input.touchCount <= 1) {
			m_mouseDown = true;
		}
	}

	void OnMouseUp() {
		if (MainCameraManager.instance.cameraState != MainCameraManager.State.DIVEMODE) {
			// m_isValidClick is set only in Update when a drag or orbit starts after a press, and
			// it is reset after every release here.
			if (m_isValidClick) {
				HotspotClicked();
			}
			m_isValidClick = false;
		}
	}

	void Update() {
		if (m_mouseDown) {
			if (InputManager.instance.isDragStart() || InputManager.instance.isOrbitStart()) {
				m_lastMousePosition = InputManager.instance.mousePosition;
				m_deltaMovement = 0;
				m_isValidClick = true;
			}

			if (InputManager.instance.isDragUpdate() || InputManager.instance.isOrbitUpdate()) {
				Vector3 newMousePosition = InputManager.instance.mousePosition;
				m_deltaMovement += (newMousePosition - m_lastMousePosition).magnitude;
				// The tolerance scales with screen height, e.g. 15 * 1200 / 600 = 30 pixels of
				// summed movement on a 1200-pixel screen; moving farther cancels the click.
				if (m_deltaMovement > m_clickMoveTolerance * Screen.height / 600f) {
					m_isValidClick = false;
				}
				m_lastMousePosition = newMousePosition;
			}

			// A drag-zoom ending also cancels the click.
			if (InputManager.instance.isDragZoomEnd()) {
				m_isValidClick = false;
			}
		}
		// This check runs even without a press, so the press flag clears on any drag or orbit end.
		if (InputManager.instance.isDragEnd() || InputManager.instance.isOrbitEnd()) {
			m_mouseDown = false;
		}
	}

	public void OnLanguageChange(SystemLanguage lang) {
		// Uses the language passed with the event rather than the stored user setting.
		Reef.LanguageContent content = ReefDataUtil.GetLanguageContent(m_hotspotData.languages, Localization.GetLanguageId(lang));
		string title = content != null ? content.title : string.Empty;
		SetLabel(title);
	}
}
