/*
 * Turns raw touches into orbit and drag-zoom gesture events, and also answers escape-key and
 * finger-position queries. update runs once per frame and does four things: it detects edges in
 * the touch count, latches whether a contact began over UI, moves a three-state machine between no
 * gesture, one-finger orbit and two-finger drag-zoom, and raises start and end flags. The Start
 * and End queries return those flags and clear them through an end-of-frame coroutine hosted on
 * InputManager's singleton, so every query in that frame sees the event. Scroll, keyboard
 * movement, plain drag and zoom queries report fixed zero or false values.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.EventSystems;

using Touch = UnityEngine.Touch;

public class MobileInputDevice : IInputDevice
{
    private enum State
    {
        NONE,
        DRAG_ZOOM,
        ORBIT,
    }

    private bool  m_onEscapeDown;
    private State m_state;
    /// <summary>
    /// Edge-detection latches that each allow one "down" frame. The first is re-armed only when the
    /// touch count drops to zero; the second is re-armed when it drops to exactly one.
    /// </summary>
    private bool  m_canThrowDownStart_touchcount_1_event      = true;
    private bool  m_canThrowDownStart_touchcount_2_event      = true;
    /// <summary>
    /// Set when the first or second touch of a contact started over UI, and kept until that contact
    /// ends, so a contact begun on UI does not start orbit or drag-zoom.
    /// </summary>
    private bool  m_firstPressDownOnUI_touchcount_1;
    private bool  m_firstPressDownOnUI_touchcount_2;
    private bool  m_fireOnOrbitStart;
    private bool  m_fireOnOrbitEnd;
    private bool  m_fireOnDragZoomStart;
    private bool  m_fireOnDragZoomEnd;
    /// <summary>
    /// Last known finger positions, returned by mousePosition and finger2Position once the fingers
    /// have lifted.
    /// </summary>
    private Vector3 m_lastTouch0Pos = Vector3.zero;
    private Vector3 m_lastTouch1Pos = Vector3.zero;
        
    public void update()
    {
        m_onEscapeDown = Input.GetKeyDown(KeyCode.Escape);

        bool touchcount_1_down = false;
        bool touchcount_2_down = false;
        if (Input.touchCount == 0)
        {
            m_canThrowDownStart_touchcount_1_event = true;
        }
        else if (Input.touchCount > 0)
        {
            if (m_canThrowDownStart_touchcount_1_event)
            {
                m_canThrowDownStart_touchcount_1_event = false;
                touchcount_1_down = true;
            }
            if (Input.touchCount > 1)
            {
                if (m_canThrowDownStart_touchcount_2_event)
                {
                    m_canThrowDownStart_touchcount_2_event = false;
                    touchcount_2_down = true;
                }
            }
            else
            {
                m_canThrowDownStart_touchcount_2_event = true;
            }
        }

        // Checked only on the frame the first touch lands. A tap that starts on a button therefore
        // keeps the flag true for the whole contact, even if the finger slides off.
        if(touchcount_1_down && EventSystem.current.IsPointerOverGameObject(0))
            m_firstPressDownOnUI_touchcount_1 = true;
        else if (Input.touchCount == 0)
            m_firstPressDownOnUI_touchcount_1 = false;

        

        if (touchcount_2_down && EventSystem.current.IsPointerOverGameObject(1))
            m_firstPressDownOnUI_touchcount_2 = true;
        else if (Input.touchCount < 2)
            m_firstPressDownOnUI_touchcount_2 = false;

        bool touchHandled = false;
        // A second finger arriving during an orbit first ends the orbit and returns to NONE;
        // drag-zoom starts on the following frame, because it requires NONE. Trace: frame 1, one
        // finger gives ORBIT with orbit start; frame 2, a second finger gives NONE with orbit end;
        // frame 3 gives DRAG_ZOOM with drag-zoom start.
        if (Input.touchCount == 2)
        {
            // If the second finger is ending or cancelled, the touch stays unhandled. Because the
            // count is still 2, the one-finger branch is skipped as well, so the active gesture
            // ends below.
            if (Input.touches[1].phase != TouchPhase.Canceled && Input.touches[1].phase != TouchPhase.Ended)
            {
                if (m_state == State.ORBIT)
                {
                    m_state              = State.NONE;
                    m_fireOnOrbitEnd     = true;
                }
                else if (m_state == State.NONE && !m_firstPressDownOnUI_touchcount_1 && !m_firstPressDownOnUI_touchcount_2)
                {
                    m_state                  = State.DRAG_ZOOM;
                    m_fireOnDragZoomStart    = true;
                }
                touchHandled = true;
            }
        }
        if (!touchHandled && Input.touchCount == 1)
        {
            if (Input.touches[0].phase != TouchPhase.Canceled && Input.touches[0].phase != TouchPhase.Ended)
            {
                // Dropping from two fingers to one ends drag-zoom without starting an orbit in the
                // same frame; the orbit can start on the next frame.
                if (m_state == State.NONE && !m_firstPressDownOnUI_touchcount_1)
                {
                    m_state          = State.ORBIT;
                    m_fireOnOrbitStart   = true;
                }
                else if (m_state == State.DRAG_ZOOM)
                {
                    m_state              = State.NONE;
                    m_fireOnDragZoomEnd  = true;
                }
                touchHandled = true;
            }
        }
        // With no touches, or with the fingers lifting, whichever gesture is active ends.
        if (!touchHandled)
        {
            if (m_state == State.ORBIT)
            {
                m_state          = State.NONE;
                m_fireOnOrbitEnd = true;
            }
            else if(m_state == State.DRAG_ZOOM)
            {
                m_state             = State.NONE;
                m_fireOnDragZoomEnd = true;
            }
        }

        // Positions are recorded after the state update, so the last-known values carry over into
        // frames with fewer touches.
        if(Input.touchCount == 2)
        {
            m_lastTouch0Pos = Input.GetTouch(0).position;
            m_lastTouch1Pos = Input.GetTouch(1).position;
        }
        else if(Input.touchCount == 1)
        {
            m_lastTouch0Pos = Input.GetTouch(0).position;
        }

        // Calling the queries here starts the clearing coroutines for any flag raised this frame,
        // even when no other script asks.
        isDragStart();
        isOrbitStart();
        isZoomStart();
        isDragZoomStart();

        isDragEnd();
        isOrbitEnd();
        isZoomEnd();
        isDragZoomEnd();
    }

    public float scrollValue => 0.0f;

    public Vector3 mousePosition =>
        Input.touchCount > 0 ?
            Input.GetTouch(0).position : m_lastTouch0Pos;

    public Vector3 finger2Position =>
        Input.touchCount > 1 ?
            Input.GetTouch(1).position : m_lastTouch1Pos;

    public Vector2 deltaMouseOrJoystick
    {
        get
        {
            // With several touches, the rightmost touch drives the delta and the joystick check is
            // skipped. With one touch while the left joystick's input is non-zero, the delta is
            // dropped unless the touch lies beyond 37% of the screen width.
            Vector2 output = Vector2.zero;
            if (Input.touchCount > 0)
            {
                Touch primaryTouch = Input.GetTouch(0);

                bool hasTouchedJoystick = false;
                if (Input.touchCount > 1)
                {
                    foreach (Touch touch in Input.touches)
                    {
                        if(touch.position.x > primaryTouch.position.x)
                        {
                            primaryTouch = touch;
                        }
                    }
                }
                else
                {
                    if (InputManager.instance.joystickLeft.input.sqrMagnitude > 0.0f)
                        hasTouchedJoystick = true;
                }


                float percentX = primaryTouch.position.x / Screen.width;
                if (!hasTouchedJoystick || percentX > 0.37f)
                {
                    Vector2 pos = primaryTouch.deltaPosition;
                    // Scales the delta by screen width. For example, on a 1000-pixel-wide screen
                    // the divisor is 5, so a 10-pixel move gives 2.
                    pos.x /= (Screen.width / 200f);
                    pos.y /= (Screen.width / 200f);

                    output = pos;
                }
            }
            return output;
        }
    }

    public bool onSpeedIncreasePressed => false;
    public bool onSpeedDecreasePressed => false;
    public bool onMoveForward => false;
    public bool onMoveBackward => false;
    public bool onMoveLeft => false;
    public bool onMoveRight => false;

    public bool isDragStart()
    {
        return false;
    }

    public bool isDragUpdate()
    {
        return false;
    }

    public bool isDragEnd()
    {
        return false;
    }

    private IEnumerator endOrbitEnd()
    {
        // Waiting for the end of the frame keeps the flag true for every query made during this
        // frame; the next update can raise it again.
        yield return new WaitForEndOfFrame();
        m_fireOnOrbitEnd = false;
    }

    private IEnumerator endOrbitStart()
    {
        yield return new WaitForEndOfFrame();
        m_fireOnOrbitStart = false;
    }

    private IEnumerator endDragZoomEnd()
    {
        yield return new WaitForEndOfFrame();
        m_fireOnDragZoomEnd = false;
    }

    private IEnumerator endDragZoomStart()
    {
        yield return new WaitForEndOfFrame();
        m_fireOnDragZoomStart = false;
    }

    public bool isOrbitStart()
    {
        if(m_fireOnOrbitStart)
        {
            InputManager.instance.StartCoroutine(endOrbitStart());
            return true;
        }
        return false;
    }

    /// <summary>
    /// True on every frame the state machine is in ORBIT, including the frame the orbit starts.
    /// </summary>
    public bool isOrbitUpdate()
    {
        if (m_state == State.ORBIT)
        {
            return true;
        }
        return false;
    }

    public bool isOrbitEnd()
    {
        if(m_fireOnOrbitEnd)
        {
            InputManager.instance.StartCoroutine(endOrbitEnd());
            return true;
        }
        return false;
    }

    public bool isZoomStart()
    {
        return false;
    }

    public bool isZoomUpdate()
    {
        return false;
    }

    public bool isZoomEnd()
    {
        return false;
    }

    public bool isBackPressed()
    {
        return m_onEscapeDown;
    }

    public bool is1Pressed()
    {
        return false;
    }

    public bool isDragZoomStart()
    {
        if(m_fireOnDragZoomStart)
        {
            InputManager.instance.StartCoroutine(endDragZoomStart());
            return true;
        }
        return false;
    }

    public bool isDragZoomUpdate()
    {
        if (m_state == State.DRAG_ZOOM)
        {
            return true;
        }
        return false;
    }

    public bool isDragZoomEnd()
    {
        if (m_fireOnDragZoomEnd)
        {
            InputManager.instance.StartCoroutine(endDragZoomEnd());
            return true;
        }
        return false;
    }

    /// <summary>
    /// Uses pointer id 0, the first touch.
    /// </summary>
    public bool isPointerOverGameObject()
    {
        return EventSystem.current.IsPointerOverGameObject(0);
    }

    public bool isPointerOverGameObject(int id)
    {
        return EventSystem.current.IsPointerOverGameObject(id);
    }
}
