/*
 * Samples mouse buttons, keyboard keys, mouse axes and application focus once per frame in update,
 * turning them into per-frame down, hold and up flags. Each button maps to a gesture: the left
 * button orbits, the right button or LeftAlt drags, and the middle button or LeftControl zooms. A
 * single State allows one gesture at a time; a Start query claims it on a press, and the matching
 * End query releases it through an end-of-frame coroutine hosted on InputManager's singleton.
 * update calls every Start and End query itself, so the state moves even if nothing else asks.
 */
using UnityEngine;

using System.Collections;

using UnityEngine.EventSystems;

public class StandaloneInputDevice : IInputDevice
{
    /// <summary>
    /// Selects which flags isClickedDown, isClickedHold and isClickedUp read. ONE is button 0, TWO
    /// is button 1 or LeftAlt, THREE is button 2 or LeftControl, and ONE_AND_TWO is the two-button
    /// chord.
    /// </summary>
    private enum Index     
    { 
        ONE,
        TWO, 
        ONE_AND_TWO, 
        THREE 
    }

    private enum State
    {
        NONE,
        DRAG,
        ORBIT,
        ZOOM
    }

    private bool  m_onClickedDown_0;      
    private bool  m_onClickedDown_1;      
    private bool  m_onClickedDown_0_and_1;
    private bool  m_onClickedHold_0;      
    private bool  m_onClickedHold_1;      
    private bool  m_onClickedHold_0_and_1;
    private bool  m_onClickedUp_0;        
    private bool  m_onClickedUp_1;        
    private bool  m_onClickedUp_0_or_1;
    private bool m_onClickedDown_2;
    private bool m_onClickedHold_2;
    private bool m_onClickedUp_2;

    private bool  m_onEscapeDown;
    /// <summary>
    /// Latches from a chord press until either of its buttons is released, so the chord's up flag
    /// fires only for chords that started with both buttons down.
    /// </summary>
    private bool  m_wasClickedDown_0_and_1 = false;
    private float m_scrollValue;
    private Vector2 m_deltaMouse;

    private bool  m_onPlusUp;
    private bool  m_onMinusUp;

    private bool  m_onForwardHold;
    private bool  m_onBackwardHold;
    private bool  m_onLeftHold;
    private bool  m_onRightHold;
    private bool  m_is1Pressed;

    private State m_state;

    private bool m_lastIsApplicationFocused = true;

    public void update()
    {
        // A focus change drops any active gesture, so a button released while the window was
        // unfocused does not leave a gesture stuck.
        if (Application.isFocused != m_lastIsApplicationFocused)
        {
            m_lastIsApplicationFocused = Application.isFocused;
            m_state = State.NONE;
        }
        // Axis values are read every frame, whatever the gesture state.
        m_deltaMouse.x = Input.GetAxis("Mouse X");
        m_deltaMouse.y = Input.GetAxis("Mouse Y");

        m_onForwardHold  = Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow);
        m_onBackwardHold = Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow);
        m_onLeftHold     = Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow);
        m_onRightHold    = Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow);

        // Speed changes and the 1 key act on key release, not on key press.
        m_onPlusUp       = Input.GetKeyUp(KeyCode.E) || Input.GetKeyUp(KeyCode.KeypadPlus);
        m_onMinusUp      = Input.GetKeyUp(KeyCode.R) || Input.GetKeyUp(KeyCode.KeypadMinus);

        m_is1Pressed     = Input.GetKeyUp(KeyCode.Keypad1) || Input.GetKeyUp(KeyCode.Alpha1);

        // Only the down flags are masked by UI hits; hold and up flags are not. A gesture begun
        // off UI therefore keeps updating, and still ends, after the pointer moves onto UI.
        var overgameObject = EventSystem.current.IsPointerOverGameObject();
        m_onClickedDown_0 = Input.GetMouseButtonDown(0) && !overgameObject;
        m_onClickedDown_1 = (Input.GetMouseButtonDown(1) || Input.GetKeyDown(KeyCode.LeftAlt)) && !overgameObject;
        m_onClickedDown_2 = (Input.GetMouseButtonDown(2) || Input.GetKeyDown(KeyCode.LeftControl)) && !overgameObject;
        // A chord registers when one button goes down this frame while the other is already held,
        // for example left held and then right pressed.
        m_onClickedDown_0_and_1 = ((m_onClickedDown_0 && Input.GetMouseButton(1)) || (m_onClickedDown_1 && Input.GetMouseButton(0))) && !overgameObject;
        m_onEscapeDown =  Input.GetKeyDown(KeyCode.Escape);

        if (m_onClickedDown_0_and_1)
        {
            m_wasClickedDown_0_and_1 = true;
        }

        m_onClickedHold_0        = Input.GetMouseButton(0);
        m_onClickedHold_1        = Input.GetMouseButton(1) || Input.GetKey(KeyCode.LeftAlt);
        m_onClickedHold_2        = Input.GetMouseButton(2) || Input.GetKey(KeyCode.LeftControl);
        m_onClickedHold_0_and_1  = m_onClickedHold_0 && m_onClickedHold_1;

        m_onClickedUp_0          = Input.GetMouseButtonUp(0);
        m_onClickedUp_1          = Input.GetMouseButtonUp(1) || Input.GetKeyUp(KeyCode.LeftAlt);
        m_onClickedUp_2          = Input.GetMouseButtonUp(2) || Input.GetKeyUp(KeyCode.LeftControl);
        m_onClickedUp_0_or_1     = m_wasClickedDown_0_and_1 && (m_onClickedUp_0 || m_onClickedUp_1);

        if (m_onClickedUp_0_or_1)
            m_wasClickedDown_0_and_1 = false;

        m_scrollValue = 0.0f;
        // Scroll is reported only when no gesture button is held and the pointer is off UI;
        // otherwise it stays zero.
        if (!m_onClickedHold_0 && !m_onClickedHold_1 && !m_onClickedHold_2 && !overgameObject)
        {
            m_scrollValue = Input.GetAxis("Mouse ScrollWheel");
        }

        // Start queries run before End queries, so a press and a release in the same frame both
        // begin and end the gesture.
        isDragStart();
        isOrbitStart();
        isZoomStart();
        isDragZoomStart();

        isDragEnd();
        isOrbitEnd();
        isZoomEnd();
        isDragZoomEnd();
    }


    private bool isClickedDown(Index index)
    {
        switch(index)
        {
            case Index.ONE:
            {
                return m_onClickedDown_0;
            }
            case Index.TWO:
            {
                return m_onClickedDown_1;
            }
            case Index.ONE_AND_TWO:
            {
                return m_onClickedDown_0_and_1;
            }
            case Index.THREE:
            {
                return m_onClickedDown_2;
            }
            default:
            {
                return false;
            }
        }
    }

    private bool isClickedHold(Index index)
    {
        switch(index)
        {
            case Index.ONE:
            {
                return m_onClickedHold_0;
            }
            case Index.TWO:
            {
                return m_onClickedHold_1;
            }
            case Index.ONE_AND_TWO:
            {
                return m_onClickedHold_0_and_1;
            }
            case Index.THREE:
            {
                return m_onClickedHold_2;
            }
            default:
            {
                return false;
            }
        }
    }

    private bool isClickedUp(Index index)
    {
        switch(index)
        {
            case Index.ONE:
            {
                return m_onClickedUp_0;
            }
            case Index.TWO:
            {
                return m_onClickedUp_1;
            }
            case Index.ONE_AND_TWO:
            {
                return m_onClickedUp_0_or_1;
            }
            case Index.THREE:
            {
                return m_onClickedUp_2;
            }
            default:
            {
                return false;
            }
        }
    }

    public float   scrollValue          => m_scrollValue;
    public Vector3 mousePosition        => Input.mousePosition;

    /// <summary>
    /// This device has no second pointer, so finger2Position is zero and the drag-zoom queries
    /// return false.
    /// </summary>
    public Vector3 finger2Position      => Vector3.zero;
    public Vector2 deltaMouseOrJoystick => m_deltaMouse;

    public bool    onSpeedIncreasePressed => m_onPlusUp;
    public bool    onSpeedDecreasePressed => m_onMinusUp;
    public bool    onMoveForward          => m_onForwardHold;
    public bool    onMoveBackward         => m_onBackwardHold;
    public bool    onMoveLeft             => m_onLeftHold;
    public bool    onMoveRight            => m_onRightHold;

    public bool isDragStart()
    {
        // Accepting DRAG as well as NONE means a second call in the same frame, after update has
        // already claimed the state, still returns true. A press while another gesture is active
        // is ignored, for example a right-click during an orbit.
        if (m_state == State.NONE || m_state == State.DRAG)
        {
            if (isClickedDown(Index.TWO))
            {
                m_state = State.DRAG;
                return true;
            }
        }
        return false;
    }

    public bool isDragUpdate()
    {
        // Returns false on the release frame because hold is no longer set, although the state
        // stays DRAG until the end-of-frame reset.
        if (m_state == State.DRAG && isClickedHold(Index.TWO))
        {
            return true;
        }
        return false;
    }

    public bool isDragEnd()
    {
        if (m_state == State.DRAG && isClickedUp(Index.TWO))
        {
            // The state is reset at the end of the frame rather than now, so later End queries in
            // this frame still report true.
            InputManager.instance.StartCoroutine(endState());
            return true;
        }
        return false;
    }

    /// <summary>
    /// Shared by all three gestures; at the end of the frame it sets NONE, whatever state is active
    /// then.
    /// </summary>
    private IEnumerator endState()
    {
        yield return new WaitForEndOfFrame();
        m_state = State.NONE;
    }

    public bool isOrbitStart()
    {
        if (m_state == State.NONE || m_state == State.ORBIT)
        {
            if (isClickedDown(Index.ONE))
            {
                m_state = State.ORBIT;
                return true;
            }
        }
        return false;
    }

    public bool isOrbitUpdate()
    {
        if (m_state == State.ORBIT && isClickedHold(Index.ONE))
        {
            return true;
        }
        return false;
    }

    public bool isOrbitEnd()
    {
        if (m_state == State.ORBIT && isClickedUp(Index.ONE))
        {
            InputManager.instance.StartCoroutine(endState());
            return true;
        }
        return false;
    }

    public bool isZoomStart()
    {
        if(m_state == State.NONE || m_state == State.ZOOM)
        {
            if (isClickedDown(Index.THREE))
            {
                m_state = State.ZOOM;
                return true;
            }
        }
        return false;
    }

    public bool isZoomUpdate()
    {
        if (m_state == State.ZOOM && isClickedHold(Index.THREE))
        {
            return true;
        }
        return false;
    }

    public bool isZoomEnd()
    {
        if (m_state == State.ZOOM && isClickedUp(Index.THREE))
        {
            InputManager.instance.StartCoroutine(endState());
            return true;
        }
        return false;
    }

    public bool isBackPressed()
    {
        return m_onEscapeDown;
    }

    public bool is1Pressed()
    {
        return m_is1Pressed;
    }

    public bool isDragZoomStart()
    {
        return false;
    }

    public bool isDragZoomUpdate()
    {
        return false;
    }

    public bool isDragZoomEnd()
    {
        return false;
    }

    public bool isPointerOverGameObject()
    {
        return EventSystem.current.IsPointerOverGameObject();
    }

    public bool isPointerOverGameObject(int id)
    {
        return EventSystem.current.IsPointerOverGameObject();
    }
}
