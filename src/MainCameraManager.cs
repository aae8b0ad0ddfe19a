/*
 * Owns the scene's two main cameras, taken from its first two children, and switches between a
 * top-down 2D view, a perspective 3D view and dive mode in response to EventManager events. Each
 * switch updates which camera is tagged "MainCamera" and active, activates exactly one of the
 * three camera controller objects, and records the state it left. It then fires
 * "OnMainCameraChanged" with the new camera. Leaving dive mode replays the remembered state
 * through the 2D/3D handler. Other code reaches it through the SingletonBehaviour-backed instance
 * property.
 */
using UnityEngine;

public class MainCameraManager : MonoBehaviour
{
    public enum State
    {
        VIEW_2D,
        VIEW_3D,
        DIVEMODE,
    }


    private GameObject m_mainCameraPerspectiveGameObject;
    private GameObject m_mainCameraTopDownGameObject;

    private Camera m_mainCameraPerspectiveCamera;
    private Camera m_mainCameraTopDownCamera;

    private Camera m_currentMainCamera;
    private Transform m_currentMainCameraTransform;

    private State m_cameraState = State.VIEW_3D;

    /// <summary>
    /// Used only when leaving dive mode to decide between 2D and 3D, and overwritten on every
    /// switch.
    /// </summary>
    private State m_previousCameraState = State.VIEW_3D;

    public Camera mainCameraPerspective
    {
        get { return m_mainCameraPerspectiveCamera; }
    }

    public Camera mainCameraTopDown
    {
        get
        {
            return m_mainCameraTopDownCamera;
        }
    }

    public Camera CurrentMainCamera { get { return m_currentMainCamera; } }
    public Transform currentMainCameraTransform { get { return m_currentMainCameraTransform; } }

    /// <summary>
    /// Returns the first direct child of the current main camera that has a Camera, or null when
    /// there is none.
    /// </summary>
    public Camera find_3D_UI_camera_ofCurrentMainCamera()
    {
        for (int i = 0; i < m_currentMainCameraTransform.childCount; i++)
        {
            Transform childCam = currentMainCameraTransform.GetChild(i);
            Camera cam = childCam.GetComponent<Camera>();
            if (cam != null)
            {
                return cam;
            }
        }

        return null;
    }

    public State cameraState { get { return m_cameraState; } }

    public static MainCameraManager instance
    {
        get
        {
            return SingletonBehaviour<MainCameraManager>.instance;
        }
    }

    void Awake()
    {
        SingletonBehaviour<MainCameraManager>.instance = this;

        // Child order is required: index 0 must be the perspective camera and index 1 the top-down
        // camera.
        m_mainCameraPerspectiveGameObject = transform.GetChild(0).gameObject;
        m_mainCameraTopDownGameObject = transform.GetChild(1).gameObject;

        m_mainCameraPerspectiveCamera = m_mainCameraPerspectiveGameObject.GetComponent<Camera>();
        m_mainCameraTopDownCamera = m_mainCameraTopDownGameObject.GetComponent<Camera>();

        m_currentMainCamera = m_mainCameraPerspectiveCamera;
        m_currentMainCameraTransform = m_currentMainCamera.transform;

        m_previousCameraState = m_cameraState;
    }

    void OnEnable()
    {
        EventManager.instance.register<bool>("OnToggle_3D_2D_view", onToggle_3D_2D_view);
        EventManager.instance.register<bool>("OnToggleDivemode", onToggleDivemode);

        EventManager.instance.register<bool>("OnToggleOverviewMenu", OnToggleOverviewMenu);
    }

    void OnDisable()
    {
        EventManager.instance.unregister<bool>("OnToggle_3D_2D_view", onToggle_3D_2D_view);
        EventManager.instance.unregister<bool>("OnToggleDivemode", onToggleDivemode);

        EventManager.instance.unregister<bool>("OnToggleOverviewMenu", OnToggleOverviewMenu);
    }

    /// <summary>
    /// Turns off rendering of whichever camera is current while the overview menu is open, and
    /// turns it back on when the menu closes.
    /// </summary>
    private void OnToggleOverviewMenu(bool enable)
    {
        if (enable) //toggle on
        {
            m_currentMainCamera.enabled = false;
        }
        else //toggle off
        {
            m_currentMainCamera.enabled = true;
        }
    }

    void onToggle_3D_2D_view(bool is_2D_view)
    {
        Camera newMainCamera = m_mainCameraPerspectiveCamera;

        // The "MainCamera" tag moves to the camera being shown so that Camera.main follows the
        // active view.
        if (is_2D_view)
        {
            m_mainCameraPerspectiveGameObject.tag = "Untagged";
            m_mainCameraTopDownGameObject.tag = "MainCamera";
            m_mainCameraTopDownCamera.enabled = true;
            m_mainCameraPerspectiveGameObject.SetActive(false);
            m_mainCameraTopDownGameObject.SetActive(true);

            newMainCamera = m_mainCameraTopDownCamera;

            // Coming from dive mode, this records DIVEMODE. For example, going from 2D into dive
            // mode and back stores VIEW_2D, then DIVEMODE once 2D is restored.
            m_previousCameraState = m_cameraState;
            m_cameraState = State.VIEW_2D;

            OverviewReferences.refs.perspectiveCameraController.SetActive(false);
            OverviewReferences.refs.topDownCameraController.SetActive(true);
            OverviewReferences.refs.divemodeCameraController.SetActive(false);
        }
        else
        {
            m_mainCameraPerspectiveGameObject.tag = "MainCamera";
            m_mainCameraTopDownGameObject.tag = "Untagged";
            m_mainCameraPerspectiveCamera.enabled = true;
            m_mainCameraPerspectiveGameObject.SetActive(true);
            m_mainCameraTopDownGameObject.SetActive(false);

            m_previousCameraState = m_cameraState;
            m_cameraState = State.VIEW_3D;

            OverviewReferences.refs.perspectiveCameraController.SetActive(true);
            OverviewReferences.refs.topDownCameraController.SetActive(false);
            OverviewReferences.refs.divemodeCameraController.SetActive(false);
        }

        // The current camera is updated before the event fires, so listeners reading
        // CurrentMainCamera see the new one.
        m_currentMainCamera = newMainCamera;
        m_currentMainCameraTransform = newMainCamera.transform;

        EventManager.instance.fire("OnMainCameraChanged", newMainCamera);
    }

    void onToggleDivemode(bool isDivemodeOn)
    {
        // Dive mode always uses the perspective camera, so it is reactivated even when coming from
        // the 2D view.
        if (isDivemodeOn) //toggle on
        {
            m_previousCameraState = m_cameraState;
            m_cameraState = State.DIVEMODE;

            m_mainCameraPerspectiveGameObject.tag = "MainCamera";
            m_mainCameraTopDownGameObject.tag = "Untagged";
            m_mainCameraPerspectiveGameObject.SetActive(true);
            m_mainCameraTopDownGameObject.SetActive(false);

            OverviewReferences.refs.perspectiveCameraController.SetActive(false);
            OverviewReferences.refs.topDownCameraController.SetActive(false);
            OverviewReferences.refs.divemodeCameraController.SetActive(true);

            m_currentMainCamera = m_mainCameraPerspectiveCamera;
            m_currentMainCameraTransform = m_currentMainCamera.transform;

            EventManager.instance.fire("OnMainCameraChanged", m_currentMainCamera);
        }
        else //toggle off
        {

            // Leaving dive mode goes back to the view that was active before entering it, reusing
            // the full 2D/3D switch including its event.
            if (m_previousCameraState == State.VIEW_2D)
            {
                onToggle_3D_2D_view(true);
            }
            else
            {
                onToggle_3D_2D_view(false);
            }
        }
    }

    void Start()
    {

    }
}
