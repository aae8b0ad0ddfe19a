using System.Collections;
using UnityEngine;

public class UI_TutorialController : MonoBehaviour
{
	private enum MobileInputTutorialState
	{
		SHOW_MOBILE_INPUT_TUT_ROTATE,
		SHOW_MOBILE_INPUT_TUT_DRAG,
		SHOW_MOBILE_INPUT_TUT_ZOOM_IN,
		SHOW_MOBILE_INPUT_TUT_ZOOM_OUT,
		NONE
	}

	private bool m_isSceneInitialized;

	private GameObject m_mobileInputTutorialsAllAtOnce;

	private GameObject m_mobileInputTutorialsCongratulation;

	private bool m_updateTutorialState;

	private GameObject[] m_mobileInputTutorials = new GameObject[4];

	private MobileInputTutorialState m_mobileInputTutorialState = MobileInputTutorialState.NONE;

	private Vector3 m_lastCamPos = Vector3.zero;

	private float m_timeToShowMobileInputTutorialsAllAtOnce = 5f;

	private float m_pastedTimeToShowMobileInputTutorialsAllAtOnce;

	private bool m_updateMobileInputTutorialsAllAtOnce;

	private void Start()
	{
	}

	private void OnEnable()
	{
		EventManager.instance.register("OnSceneInitialized", onSceneIsInitialized);
	}

	private void OnDisable()
	{
		EventManager.instance.unregister("OnSceneInitialized", onSceneIsInitialized);
	}

	private void onSceneIsInitialized()
	{
		m_isSceneInitialized = true;
	}

	private void Awake()
	{
		int mobileInputTutorialState = PlayerPrefsDatabase.instance.getMobileInputTutorialState();
		m_mobileInputTutorialState = (MobileInputTutorialState)mobileInputTutorialState;
		Transform transform = base.transform.Find("MobileInputTutorials");
		// Stored state 0 to 3 is the next step to show. NONE (4) or more means the guide was
		// finished, so the combined hint shows instead.
		if (mobileInputTutorialState < 4)
		{
			m_updateTutorialState = true;
			m_mobileInputTutorials[0] = transform.Find("Rotate").gameObject;
			m_mobileInputTutorials[1] = transform.Find("Drag").gameObject;
			m_mobileInputTutorials[2] = transform.Find("ZoomIn").gameObject;
			m_mobileInputTutorials[3] = transform.Find("ZoomOut").gameObject;
			m_mobileInputTutorialsCongratulation = transform.Find("Congratulation").gameObject;
			m_mobileInputTutorials[mobileInputTutorialState].SetActive(true);
		}
		else
		{
			m_mobileInputTutorialsAllAtOnce = transform.Find("AllAtOnce").gameObject;
			m_mobileInputTutorialsAllAtOnce.SetActive(true);
			m_updateMobileInputTutorialsAllAtOnce = true;
		}
	}

	private void Update()
	{
		// Input is ignored until the OnSceneInitialized event has fired.
		if (!m_isSceneInitialized)
		{
			return;
		}
		if (m_updateTutorialState)
		{
			if (InputManager.instance.isOrbitEnd() && m_mobileInputTutorialState == MobileInputTutorialState.SHOW_MOBILE_INPUT_TUT_ROTATE)
			{
				incrementMobileInputTutorialState();
			}
			if (InputManager.instance.isDragZoomStart())
			{
				// Camera position at gesture start, compared with the position at gesture end
				// below.
				m_lastCamPos = MainCameraManager.instance.currentMainCameraTransform.position;
			}
			// The rotate check above runs every frame. The drag and zoom checks run only on the
			// frame a drag or zoom ends.
			if (!InputManager.instance.isDragZoomEnd())
			{
				return;
			}
			Vector3 position = MainCameraManager.instance.currentMainCameraTransform.position;
			Vector3 vector = position - m_lastCamPos;
			// Splits the camera's movement into right, up and forward parts along its own axes.
			Vector3 vector2 = Vector3.Project(vector, MainCameraManager.instance.currentMainCameraTransform.right);
			Vector3 vector3 = Vector3.Project(vector, MainCameraManager.instance.currentMainCameraTransform.up);
			Vector3 vector4 = Vector3.Project(vector, MainCameraManager.instance.currentMainCameraTransform.forward);
			// True for forward or zero movement, and also for backward movement under half a unit,
			// e.g. back 0.3 gives 0.7 > 0.3.
			bool flag = (vector4 + MainCameraManager.instance.currentMainCameraTransform.forward).magnitude > vector4.magnitude;
			if (m_mobileInputTutorialState == MobileInputTutorialState.SHOW_MOBILE_INPUT_TUT_DRAG)
			{
				// A drag counts once the sideways or vertical part outweighs the forward part.
				if (vector3.magnitude > vector4.magnitude || vector2.magnitude > vector4.magnitude)
				{
					incrementMobileInputTutorialState();
				}
			}
			else if (m_mobileInputTutorialState == MobileInputTutorialState.SHOW_MOBILE_INPUT_TUT_ZOOM_IN)
			{
				// A zoom needs the forward part to outweigh both others, with the direction given
				// by flag.
				if (vector3.magnitude < vector4.magnitude && vector2.magnitude < vector4.magnitude && flag)
				{
					incrementMobileInputTutorialState();
				}
			}
			else if (m_mobileInputTutorialState == MobileInputTutorialState.SHOW_MOBILE_INPUT_TUT_ZOOM_OUT && vector3.magnitude < vector4.magnitude && vector2.magnitude < vector4.magnitude && !flag)
			{
				incrementMobileInputTutorialState();
			}
		}
		else
		{
			if (!m_updateMobileInputTutorialsAllAtOnce)
			{
				return;
			}
			// The combined hint hides after about 5 seconds of frame time.
			if (m_pastedTimeToShowMobileInputTutorialsAllAtOnce > m_timeToShowMobileInputTutorialsAllAtOnce)
			{
				m_pastedTimeToShowMobileInputTutorialsAllAtOnce = 0f;
				m_updateMobileInputTutorialsAllAtOnce = false;
				m_mobileInputTutorialsAllAtOnce.SetActive(false);
			}
			else
			{
				m_pastedTimeToShowMobileInputTutorialsAllAtOnce += Time.deltaTime;
			}
		}
	}

	/// <summary>
	/// Advances one step and saves it, so a restart resumes at the same step.
	/// </summary>
	private void incrementMobileInputTutorialState()
	{
		int num = (int)m_mobileInputTutorialState;
		num++;
		m_mobileInputTutorialState = (MobileInputTutorialState)num;
		PlayerPrefsDatabase.instance.setMobileInputTutorialState(num);
		if (m_mobileInputTutorialState == MobileInputTutorialState.NONE)
		{
			// Reaching NONE ends the guide with a 3-second congratulation.
			StartCoroutine(showAndDisableCongratulationTutorial(3f));
			m_updateTutorialState = false;
		}
		else
		{
			m_mobileInputTutorials[num].SetActive(true);
		}
		// Hides the finished step. At NONE, num - 1 is 3, which hides ZoomOut.
		m_mobileInputTutorials[num - 1].SetActive(false);
	}

	private IEnumerator showAndDisableCongratulationTutorial(float timeWhenDisabling)
	{
		m_mobileInputTutorialsCongratulation.SetActive(true);
		yield return new WaitForSeconds(timeWhenDisabling);
		m_mobileInputTutorialsCongratulation.SetActive(false);
	}
}
