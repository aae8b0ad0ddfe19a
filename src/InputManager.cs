/*
 * Routes the game's input queries to one IInputDevice chosen in Awake, and provides the singleton
 * whose coroutines the devices use. Unity's per-frame Update refreshes the device's state, which
 * the pass-through properties and methods then read. A bool delivered by the OnToggleControls
 * event, listened for while the component is enabled, swaps which device gesture answers the drag
 * queries and which answers the orbit queries. Zoom, drag-zoom, pointer and key queries pass
 * straight through.
 */
using UnityEngine;

public class InputManager : MonoBehaviour, IInput
{
    public Joystick                joystickRight => m_joystickRight;
    public Joystick                joystickLeft  => m_joystickLeft;
    /// <summary>
    /// Returns what Awake stores, so it is unset until this component has awoken. The devices rely
    /// on it to host their coroutines, and the mobile device uses it to reach the left joystick.
    /// </summary>
    public static InputManager     instance => SingletonBehaviour<InputManager>.instance;

    [SerializeField]
    private Joystick m_joystickRight;
    [SerializeField]
    private Joystick m_joystickLeft;
    private IInputDevice m_inputDevice;

    /// <summary>
    /// True maps drag queries to the device's drag gesture and orbit queries to its orbit gesture;
    /// false swaps the two.
    /// </summary>
    private bool m_useStandardControls = true;

    private void Awake()
    {
        SingletonBehaviour<InputManager>.instance = this;

        // isUsingMobileControls returns true here, so the mobile device is always the one created.
        if (isUsingMobileControls())
            m_inputDevice = new MobileInputDevice();
        else
            m_inputDevice = new StandaloneInputDevice();
    }

    private void OnEnable()
    {
        // Paired with the unregister in OnDisable, so a disabled manager keeps whichever mapping
        // it last received.
        EventManager.instance.register<bool>("OnToggleControls", onToggleControls);
    }

    private void OnDisable()
    {
        EventManager.instance.unregister<bool>("OnToggleControls", onToggleControls);
    }

    private void Start()
    {

    }

    private void onToggleControls(bool useStandardControls)
    {
        m_useStandardControls = useStandardControls;
    }

    private void Update()
    {
        m_inputDevice.update();
    }

    public float   scrollValue               => m_inputDevice.scrollValue;
    public Vector3 mousePosition             => m_inputDevice.mousePosition;
    public Vector3 finger2Position           => m_inputDevice.finger2Position;
    public Vector2 deltaMouseOrJoystick      => m_inputDevice.deltaMouseOrJoystick;
    public bool    onSpeedIncreasePressed    => m_inputDevice.onSpeedIncreasePressed;
    public bool    onSpeedDecreasePressed    => m_inputDevice.onSpeedDecreasePressed;
    public bool    onMoveForward             => m_inputDevice.onMoveForward;
    public bool    onMoveBackward            => m_inputDevice.onMoveBackward;
    public bool    onMoveLeft                => m_inputDevice.onMoveLeft;
    public bool    onMoveRight               => m_inputDevice.onMoveRight;

    public bool isDragStart()
    {
        // With standard controls off, drag and orbit trade places. For example, a one-finger
        // mobile orbit then reports here as a drag start, while isOrbitStart reports the device's
        // drag start instead.
        return !m_useStandardControls ? m_inputDevice.isOrbitStart() : m_inputDevice.isDragStart();
    }

    public bool isDragUpdate()
    {
        return !m_useStandardControls ? m_inputDevice.isOrbitUpdate() : m_inputDevice.isDragUpdate();
    }

    public bool isDragEnd()
    {
        return !m_useStandardControls ? m_inputDevice.isOrbitEnd() : m_inputDevice.isDragEnd();
    }

    public bool isOrbitStart()
    {
        return m_useStandardControls ? m_inputDevice.isOrbitStart() : m_inputDevice.isDragStart();
    }

    public bool isOrbitUpdate()
    {
        return m_useStandardControls ? m_inputDevice.isOrbitUpdate() : m_inputDevice.isDragUpdate();
    }

    public bool isOrbitEnd()
    {
        return m_useStandardControls ? m_inputDevice.isOrbitEnd() : m_inputDevice.isDragEnd();
    }

    public bool isZoomStart()
    {
        return m_inputDevice.isZoomStart();
    }

    public bool isZoomUpdate()
    {
        return m_inputDevice.isZoomUpdate();
    }

    public bool isZoomEnd()
    {
        return m_inputDevice.isZoomEnd();
    }

    public bool isBackPressed()
    {
        return m_inputDevice.isBackPressed();
    }

    public bool is1Pressed()
    {
        return m_inputDevice.is1Pressed();
    }

    public bool isDragZoomStart()
    {
        return m_inputDevice.isDragZoomStart();
    }

    public bool isDragZoomUpdate()
    {
        return m_inputDevice.isDragZoomUpdate();
    }

    public bool isDragZoomEnd()
    {
        return m_inputDevice.isDragZoomEnd();
    }

    public bool isUsingMobileControls()
    {
        return true;
    }

    public bool isPointerOverGameObject()
    {
        return m_inputDevice.isPointerOverGameObject();
    }

    public bool isPointerOverGameObject(int id)
    {
        return m_inputDevice.isPointerOverGameObject(id);
    }
}
