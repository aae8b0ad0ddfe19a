/*
 * Drives an orthographic top-down camera over a reef. It first fits the view to a bounding box
 * from OverviewSceneIndex, then turns drag, orbit, pinch, scroll-wheel and mouse-zoom input from
 * InputManager into pans and zoom changes. Input moves a separate target transform that is clamped
 * to the stretched bounds, and the camera eases toward that target every frame. Awake and the
 * OnSceneInitialized event run the full setup, ResetView re-fits position and zoom, and
 * OnEnable/OnDisable register and unregister both events with EventManager. Every zoom writes
 * orthographicSize on both the main camera and its child UI camera, bounded by m_minZoom and a
 * maximum of twice the fitted size.
 */
using UnityEngine;

public class TopDownCameraController : MonoBehaviour {

	/// <summary>
	/// Child camera that mirrors the main camera's orthographicSize; every zoom step writes both.
	/// </summary>
	Camera m_mainCameraCorresponding3D_UI_cam;
	Camera m_mainCamera;
	Transform m_mainCameraTransform;
	/// <summary>
	/// Hidden transform that input moves and clamps; Update then lerps the real camera toward it,
	/// which smooths every move.
	/// </summary>
	Transform m_cameraTargetTransform;

	[SerializeField]
	private float m_dragSpeed = 0.35f;
	[SerializeField]
	private float m_zoomSpeed = 50f;
	[SerializeField]
	private float m_minZoom = 10f;
	[SerializeField]
	private float m_maxZoom = 100f;
	[SerializeField]
	private float m_lerpSpeed = 20f;

	/// <summary>
	/// Not serialized, so only a code change alters how far the bounds are stretched upward.
	/// </summary>
	private float m_boundingBoxScaleFactor = 2f;

	[SerializeField]
	private float m_dragSpeedMobileModifier = 0.8f;
	[SerializeField]
	private float m_zoomSpeedMobileModifier = 0.8f;

	/// <summary>
	/// Anchors captured when a gesture starts: index 0 for drag, 1 for orbit, 2 for mouse zoom.
	/// </summary>
	Vector3 m_onClickedDown_0_CameraPos = Vector3.zero;
	Vector3 m_onClickedDown_1_CameraPos = Vector3.zero;
	Vector3 m_onClickedDown_0_MousePos = Vector3.zero;
	Vector3 m_onClickedDown_1_MousePos = Vector3.zero;
	Vector3 m_onClickedDown_2_MousePos = Vector3.zero;

	float m_onDragZoomStartZoomVal;
	Vector3 m_onDragZoomStart_CameraPos = Vector3.zero;
	Vector3 m_onDragZoomStart_MousePos = Vector3.zero;

	Bounds m_outerBounds;

	/// <summary>
	/// \__________ UNITY METHODS ____________
	/// </summary>

	private void Awake() {
		// Applied once per Awake to the inspector values; for example a drag speed of 0.35 becomes
		// 0.28.
		if (InputManager.instance.isUsingMobileControls()) {
			m_dragSpeed *= m_dragSpeedMobileModifier;
			m_zoomSpeed *= m_zoomSpeedMobileModifier;
		}

		// The camera must be known before initStartupCameraSetup positions it and creates the
		// target.
		initCamera(Camera.main);
		initStartupCameraSetup();
	}

	void OnEnable() {
		initCamera(Camera.main);
		// Snaps the target onto the current camera pose, so re-enabling does not make the camera
		// glide toward an old target.
		setupCameraTarget();

		EventManager.instance.register("OnSceneInitialized", onSceneIsInitialized);
		EventManager.instance.register("ResetView", resetView);
	}

	void OnDisable() {
		EventManager.instance.unregister("OnSceneInitialized", onSceneIsInitialized);
		EventManager.instance.unregister("ResetView", resetView);
	}

	void Start () {
	}

	/// <summary>
	/// \__________ EVENTS ____________
	/// </summary>

	void onSceneIsInitialized() {
		initStartupCameraSetup();
	}

	/// <summary>
	/// \__________ PRIVATE METHODS ____________
	/// </summary>

	void initOuterBounds(Bounds bounds) {
		// Example: extents (10, 5, 20) give maxPartSize 20 and addNorthSouthFactor 40, so the size
		// is (20, 66, 40). The offset 33 - 5 = 28 raises the center so the box's bottom stays at
		// the original bottom and all added height lies above it.
		float maxPartSize = Mathf.Max(bounds.extents.x, bounds.extents.y, bounds.extents.z);
		float addNorthSouthFactor = maxPartSize * m_boundingBoxScaleFactor;
		Vector3 outerBoundsSize = new Vector3(bounds.extents.x * 2, bounds.extents.y * 2 + addNorthSouthFactor*1.4f, bounds.extents.z * 2 );	// higher than the tweaked boundingbox! is needed for easier 'true north' camera bound
		Vector3 boundsCenterOffset = new Vector3(0f, outerBoundsSize.y * 0.5f - bounds.extents.y, 0f);
		m_outerBounds = new Bounds(bounds.center + boundsCenterOffset, outerBoundsSize);
	}

	void initOrthographicSettingsAndPosition() {
		// With the example bounds the camera sits on the box's top face, and orthographicSize
		// becomes max(10, 20) = 20, which makes m_maxZoom 40.
		Vector3 cameraPosition = m_outerBounds.center;
		cameraPosition.y += m_outerBounds.extents.y;		// m_outerbounds.extents.y = height * 3 (center and bottom part of boundingbox will be cut off)

		// north south
		m_mainCameraTransform.position = cameraPosition;

		// left right zoom
		m_mainCamera.orthographicSize = Mathf.Max(m_outerBounds.extents.x, m_outerBounds.extents.z);
		m_mainCameraCorresponding3D_UI_cam.orthographicSize = m_mainCamera.orthographicSize;

		// set zoomBounds depending on bounding box size
		m_maxZoom = m_mainCamera.orthographicSize * 2; ; // 2x bigger than the covered area is the max possible zooming value

		// true north
		if (OverviewSceneIndex.instance.m_truenorth != null) {
			// Pitch 90 looks straight down, and the roll term follows the negated true-north
			// heading plus 90, so the view turns with that transform; skipped when no true-north
			// transform is set.
			m_mainCameraTransform.rotation = Quaternion.Euler(90f, -90, -OverviewSceneIndex.instance.m_truenorth.rotation.eulerAngles.y + 90);   // X +90 so look down onto the reef
		}

		// camera target
		setupCameraTarget();
	}

	void resetView() {
		initOrthographicSettingsAndPosition();
	}

	void initStartupCameraSetup() {
		// Runs from Awake and again on OnSceneInitialized, reading m_mediumresBounds each time.
		initOuterBounds(OverviewSceneIndex.instance.m_mediumresBounds);
		initOrthographicSettingsAndPosition();
	}

	void initCamera(Camera cam) {
		m_mainCamera = cam;
		m_mainCameraTransform = m_mainCamera.transform;
		// Expects the main camera's first child to carry a Camera component.
		m_mainCameraCorresponding3D_UI_cam = m_mainCameraTransform.GetChild(0).GetComponent<Camera>();
	}

	void setupCameraTarget() {
		// Created only once and parented to this object; later calls just re-align it.
		if (m_cameraTargetTransform == null) {
			GameObject camTargetObject = new GameObject();
			camTargetObject.name = "CameraTarget";
			m_cameraTargetTransform = camTargetObject.transform;
			m_cameraTargetTransform.parent = transform;
		}
		// init target (eg on startup)
		m_cameraTargetTransform.position = m_mainCameraTransform.position;
		m_cameraTargetTransform.rotation = m_mainCameraTransform.rotation;
	}

	/// <summary>
	/// _________ Camera Controls and Limits __________
	/// </summary>

	void Update () {
		// Outside the MAIN state no input is read and the camera is not lerped, so it stays where
		// it is.
		if (OverviewState.instance.state == OverviewState.State.MAIN) {
			// drag
			if (InputManager.instance.isDragStart()) {
				m_onClickedDown_0_CameraPos = m_cameraTargetTransform.position;
				m_onClickedDown_0_MousePos = InputManager.instance.mousePosition;
			}

			// orbit
			if (InputManager.instance.isOrbitStart()) {
				m_onClickedDown_1_CameraPos = m_cameraTargetTransform.position;
				m_onClickedDown_1_MousePos = InputManager.instance.mousePosition;
			}

			// drag
			if (InputManager.instance.isDragUpdate()) {
				// The total offset since the drag began is added to the start position rather than
				// per-frame deltas, so the target always matches the pointer's displacement.
				Vector3 offsetVec = InputManager.instance.mousePosition - m_onClickedDown_0_MousePos;
				Vector3 translationVec = calculateTranslationVector(offsetVec);

				// apply
				m_cameraTargetTransform.position = m_onClickedDown_0_CameraPos + translationVec;
			}

			// orbit
			if (InputManager.instance.isOrbitUpdate()) {
				// Orbit applies the same translation as drag, only from its own start anchors; it
				// does not rotate.
				Vector3 offsetVec = InputManager.instance.mousePosition - m_onClickedDown_1_MousePos;
				Vector3 translationVec = calculateTranslationVector(offsetVec);

				// apply
				m_cameraTargetTransform.position = m_onClickedDown_1_CameraPos + translationVec;
			}

			// zoom distance
			if (InputManager.instance.isDragZoomStart()) {
				m_onDragZoomStart_CameraPos = m_cameraTargetTransform.position;
				m_onDragZoomStart_MousePos = (InputManager.instance.mousePosition + InputManager.instance.finger2Position) * 0.5f;

				m_onDragZoomStartZoomVal = (InputManager.instance.finger2Position - InputManager.instance.mousePosition).magnitude;
			}
			if (InputManager.instance.isDragZoomUpdate()) {
				// The finger midpoint pans like a drag, and the change in distance between the
				// fingers zooms.
				Vector3 offsetVec = ((InputManager.instance.mousePosition + InputManager.instance.finger2Position) * 0.5f) - m_onDragZoomStart_MousePos;
				Vector3 translationVec = calculateTranslationVector(offsetVec);

				// apply
				m_cameraTargetTransform.position = m_onDragZoomStart_CameraPos + translationVec;

				float zoomOffset = (InputManager.instance.finger2Position - InputManager.instance.mousePosition).magnitude;
				// zoom
				float zoomVal = zoomOffset - m_onDragZoomStartZoomVal;
				// Example: fingers spreading 20 pixels this frame, with mobile zoom speed 40 and
				// size 50, give 20 × 40 × 0.005 × 50 / 100 = 2, so the size drops to 48 and
				// spreading zooms in.
				m_mainCamera.orthographicSize -= zoomVal * m_zoomSpeed * 0.005f * m_mainCamera.orthographicSize / 100;
				m_mainCameraCorresponding3D_UI_cam.orthographicSize = m_mainCamera.orthographicSize;
				// Reset each frame, so the next step uses only the new change in distance.
				m_onDragZoomStartZoomVal = (InputManager.instance.finger2Position - InputManager.instance.mousePosition).magnitude;
			}

			// zoom scrollwheel
			float scrollValue = InputManager.instance.scrollValue;
			if (scrollValue > 0.01f || scrollValue < -0.01f) {	// scrolleing does not work well exactly 0 needs value threshold
				// Example: scroll 0.1, zoom speed 50 and size 40 give 0.1 × 50 × 40 / 100 = 2, so
				// the size becomes 38. Scaling by the current size keeps each step proportional.
				m_mainCamera.orthographicSize -= scrollValue * m_zoomSpeed *  m_mainCamera.orthographicSize / 100;
				m_mainCameraCorresponding3D_UI_cam.orthographicSize = m_mainCamera.orthographicSize;
			}

			// zoom
			if (InputManager.instance.isZoomStart()) {
				m_onClickedDown_2_MousePos = InputManager.instance.mousePosition;
			}
			if (InputManager.instance.isZoomUpdate()) {
				Vector3 offsetVec = InputManager.instance.mousePosition - m_onClickedDown_2_MousePos;

				// zoom
				m_mainCamera.orthographicSize -= offsetVec.y *m_zoomSpeed * 0.005f * m_mainCamera.orthographicSize / 100;
				m_mainCameraCorresponding3D_UI_cam.orthographicSize = m_mainCamera.orthographicSize;
				m_onClickedDown_2_MousePos = InputManager.instance.mousePosition;
			}

			// maintain zoom values between boundaries
			if (m_mainCamera.orthographicSize < m_minZoom) {
				m_mainCamera.orthographicSize = m_minZoom;
				m_mainCameraCorresponding3D_UI_cam.orthographicSize = m_minZoom;
			} else if (m_mainCamera.orthographicSize > m_maxZoom) {
				m_mainCamera.orthographicSize = m_maxZoom;
				m_mainCameraCorresponding3D_UI_cam.orthographicSize = m_maxZoom;
			}

			// constrain camera to remain in reef
			Vector3 clampedCameraPos = m_cameraTargetTransform.position;
			clampedCameraPos.x = Mathf.Clamp(clampedCameraPos.x, m_outerBounds.min.x, m_outerBounds.max.x);
			clampedCameraPos.z = Mathf.Clamp(clampedCameraPos.z, m_outerBounds.min.z, m_outerBounds.max.z);
			// set target transform
			m_cameraTargetTransform.position = clampedCameraPos; // use a targeting object so during camera influences so it can be lerped in the Update()

			// lerp
			m_mainCameraTransform.position = Vector3.Lerp(m_mainCameraTransform.position, m_cameraTargetTransform.position, Time.deltaTime * m_lerpSpeed);

		}
	}

	Vector3 calculateTranslationVector(Vector3 offsetVec) {
		// Maps a screen offset onto the camera's right and up axes, negated so the content follows
		// the pointer, and scales by size / 100 so panning feels the same at any zoom. Example:
		// 100 pixels right, with drag speed 0.35 and size 50, moves the target 17.5 units along
		// -right.
		return ( (m_mainCameraTransform.right * offsetVec.x + m_mainCameraTransform.up * offsetVec.y) * -m_dragSpeed) * (m_mainCamera.orthographicSize / 100);
	}

}
