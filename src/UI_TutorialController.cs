/*
 * Walks the user through four camera gestures in order: rotate, drag, zoom in and zoom out.
 * Progress is saved in PlayerPrefsDatabase, so a restart resumes at the saved step. Awake reads
 * the saved step and shows its hint, or, once every step is done, shows the combined hint, which
 * Update hides after about five seconds. Update does nothing until the OnSceneInitialized event
 * arrives. After that it checks for finished orbit gestures and for how the camera moved during a
 * drag/zoom gesture to decide whether the current step was done. incrementMobileInputTutorialState
 * advances and saves the step, swaps the visible hint, and shows a congratulation for three
 * seconds after the last step.
 */
using System.Collections;
using UnityEngine;

public class UI_TutorialController : MonoBehaviour
{
	/// <summary>
	/// The order matters: values 0 to 3 index m_mobileInputTutorials and are stored as ints, and
	/// NONE (4) means all steps are finished.
	/// </summary>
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

	/// <summary>
	/// Camera position recorded when the current drag/zoom gesture started.
	/// </summary>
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
		Transform mobileInputTutorialsTransform = transform.Find("MobileInputTutorials");
		// Saved values 0 to 3 are unfinished steps; NONE or anything higher takes the
		// combined-hint branch.
		if (mobileInputTutorialState < (int)MobileInputTutorialState.NONE)
		{
			m_updateTutorialState = true;
			m_mobileInputTutorials[0] = mobileInputTutorialsTransform.Find("Rotate").gameObject;
			m_mobileInputTutorials[1] = mobileInputTutorialsTransform.Find("Drag").gameObject;
			m_mobileInputTutorials[2] = mobileInputTutorialsTransform.Find("ZoomIn").gameObject;
			m_mobileInputTutorials[3] = mobileInputTutorialsTransform.Find("ZoomOut").gameObject;
			m_mobileInputTutorialsCongratulation = mobileInputTutorialsTransform.Find("Congratulation").gameObject;
			m_mobileInputTutorials[mobileInputTutorialState].SetActive(true);
		}
		else
		{
			m_mobileInputTutorialsAllAtOnce = mobileInputTutorialsTransform.Find("AllAtOnce").gameObject;
			m_mobileInputTutorialsAllAtOnce.SetActive(true);
			m_updateMobileInputTutorialsAllAtOnce = true;
		}
	}

	private void Update()
	{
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
				m_lastCamPos = MainCameraManager.instance.currentMainCameraTransform.position;
			}
			// All later checks need a finished drag/zoom, so any other frame stops here.
			if (!InputManager.instance.isDragZoomEnd())
			{
				return;
			}
			Vector3 position = MainCameraManager.instance.currentMainCameraTransform.position;
			// Splits the camera's displacement since the gesture began into its parts along the
			// camera's own right, up and forward axes.
			Vector3 cameraMove = position - m_lastCamPos;
			Vector3 moveRight = Vector3.Project(cameraMove, MainCameraManager.instance.currentMainCameraTransform.right);
			Vector3 moveUp = Vector3.Project(cameraMove, MainCameraManager.instance.currentMainCameraTransform.up);
			Vector3 moveForward = Vector3.Project(cameraMove, MainCameraManager.instance.currentMainCameraTransform.forward);
			// True when the forward part points along the camera's forward axis, because adding
			// forward then lengthens it. For example, 2 units forward gives 3 > 2, while 2 units
			// back gives 1 < 2. With no forward motion it is also true.
			bool movedForward = (moveForward + MainCameraManager.instance.currentMainCameraTransform.forward).magnitude > moveForward.magnitude;
			if (m_mobileInputTutorialState == MobileInputTutorialState.SHOW_MOBILE_INPUT_TUT_DRAG)
			{
				// A drag counts when either sideways part is longer than the forward part.
				if (moveUp.magnitude > moveForward.magnitude || moveRight.magnitude > moveForward.magnitude)
				{
					incrementMobileInputTutorialState();
				}
			}
			else if (m_mobileInputTutorialState == MobileInputTutorialState.SHOW_MOBILE_INPUT_TUT_ZOOM_IN)
			{
				// A zoom needs the forward part to outweigh both others, with the direction given
				// by movedForward.
				if (moveUp.magnitude < moveForward.magnitude && moveRight.magnitude < moveForward.magnitude && movedForward)
				{
					incrementMobileInputTutorialState();
				}
			}
			else if (m_mobileInputTutorialState == MobileInputTutorialState.SHOW_MOBILE_INPUT_TUT_ZOOM_OUT && moveUp.magnitude < moveForward.magnitude && moveRight.magnitude < moveForward.magnitude && !movedForward)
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
			// Counts up with frame time; once past the limit it resets the timer and hides the
			// combined hint, and after that this branch does nothing more.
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

	private void incrementMobileInputTutorialState()
	{
		// Moving past ZOOM_OUT gives NONE, which is saved, so Awake will later show the combined
		// hint instead of a step.
		int nextState = (int)m_mobileInputTutorialState;
		nextState++;
		m_mobileInputTutorialState = (MobileInputTutorialState)nextState;
		PlayerPrefsDatabase.instance.setMobileInputTutorialState(nextState);
		if (m_mobileInputTutorialState == MobileInputTutorialState.NONE)
		{
			// Setting m_updateTutorialState to false stops all further gesture checks in Update.
			StartCoroutine(showAndDisableCongratulationTutorial(3f));
			m_updateTutorialState = false;
		}
		else
		{
			m_mobileInputTutorials[nextState].SetActive(true);
		}
		// Hides the finished step. At NONE, nextState - 1 is 3, which hides ZoomOut.
		m_mobileInputTutorials[nextState - 1].SetActive(false);
	}

	private IEnumerator showAndDisableCongratulationTutorial(float timeWhenDisabling)
	{
		m_mobileInputTutorialsCongratulation.SetActive(true);
		yield return new WaitForSeconds(timeWhenDisabling);
		m_mobileInputTutorialsCongratulation.SetActive(false);
	}
}
