using UnityEngine;
using UnityEngine.EventSystems;

/** This class allows you to drag a stick around and reports its value. The component should attached to the area that accepts inputs, the stick is the graphical representation that the user controls.
 * In this class you can toggle various aspects to how the stick will react to users inputs. The idea is that you start the dragging motion on the left (or default) position of the stick and only use the stick to where you wan'T to have the component report it's value.
 * You can choose to only use the vertical axis or if you can also pull the stick down if it stays at its default position as well as if the stick should stay at the position you left it at or return to the default position
 * As a result, you can, for example, create vertical slider, horizontal slider, finger drawing surface or two button inputs. */
public class Joystick : MonoBehaviour {

	[SerializeField] Transform m_stick;
    Transform m_transform;

    [SerializeField] bool m_useOneAxisOnly;
	[SerializeField] bool m_dontResetStick;
	/// <summary>
	/// Range in pixels is this fraction of screen height, e.g. 1080 px gives 162 px of full travel.
	/// </summary>
	float m_rangeInPercentageToScreenHeight = 0.15f;//how far you can drag the screen away from the default position before it snaps back to the maximum
	float m_dontResetStickZeroTreshold = 0.25f; //if you don't reset the stick, defines how close to a 0 value it needs to be to automatically get reset
	float m_lerpToSpeed = 10; //how fast the stick moves towards the user input
	float m_lerpBackSpeed = 10; //how fast the stick moves back to the default position
    
    private bool m_isPointerDown = false;
	private bool m_lerpBack = false; //determines if the stick should become lerped to default position 

	private Vector2 m_input = Vector2.zero; //by how much the stick is shifted in percentage to its maximum, from (-1,-1) as the maximum bottom left to (1,1) as the maximum top right
    public Vector2 input {get{ return m_input; } } //retrieve the current input value

    private int m_pointerID;

    void Awake()
    {
        m_transform = transform;
    }

    void Start()
    {

    }

    void Update()
    {
        if (m_isPointerDown) //only apply changes if a pointer is down
        {
            //see how many pixels can the stick move first
            float stickMaxVectorMagnitudePixels = Screen.height * m_rangeInPercentageToScreenHeight;

            //determine if the user clicked with a mouse or touched a display
            Vector2 screenPoint = Input.mousePosition;
            // With a single touch, mousePosition is used; with more, the touch whose fingerId is
            // the pointer id.
            if (Input.touchCount > 1)
                foreach (Touch touch in Input.touches) if (touch.fingerId == m_pointerID) screenPoint = touch.position;

            //create object to keep track of what the stick should do
            var stickDeformationVector = new Vector3(screenPoint.x,screenPoint.y,0)-m_transform.position;
            
            //if using only one axis, get the absolute distance between the touch position and the origin position along the up axis of this game object
            if (m_useOneAxisOnly)
                stickDeformationVector = Vector3.Project(stickDeformationVector, m_transform.up);
            
            //clamp it to a max range
            stickDeformationVector = Vector3.ClampMagnitude(stickDeformationVector, stickMaxVectorMagnitudePixels);

            //move the stick accordingly
            Vector3 stickMovePoint = m_transform.position + stickDeformationVector;

            //lerp towards the desired position
            m_stick.position = Vector3.Lerp(m_stick.position, stickMovePoint, Time.deltaTime * m_lerpToSpeed);

            //report input value
            if (m_useOneAxisOnly)
            {
                //check if touched position is under or below the origin position along the up axis of this game object
                if ((stickDeformationVector + m_transform.up).magnitude > stickDeformationVector.magnitude)
                    m_input.y = stickDeformationVector.magnitude / stickMaxVectorMagnitudePixels;
                else
                    m_input.y = -stickDeformationVector.magnitude / stickMaxVectorMagnitudePixels;
            }
            else
            {
                //report the stick deformation in percentage relative to its maximum value
                m_input = stickDeformationVector / stickMaxVectorMagnitudePixels;
            }
        }



        else if (!m_dontResetStick && m_lerpBack)
        {
            //if not toggled to not reset the stick, lerp back towards default stick position
            m_stick.position = Vector3.Lerp(m_stick.position, m_transform.position, Time.deltaTime * m_lerpBackSpeed);

            //compute the the stick's current deformation
            var stickCurrentDeformationVector = m_stick.position - m_transform.position;
            
            //stop lerping once close to zero
            if (stickCurrentDeformationVector.magnitude < 1)
            {
                m_stick.position = m_transform.position;
                m_lerpBack = false;

                m_input = Vector2.zero;
            }
            else
            {
                //see how many pixels can the stick move
                float stickMaxVectorMagnitudePixels = Screen.height * m_rangeInPercentageToScreenHeight;

                if (m_useOneAxisOnly)
                {
                    //check if touched position is under or below the origin position along the up axis of this game object
                    if ((stickCurrentDeformationVector + m_transform.up).magnitude > stickCurrentDeformationVector.magnitude)
                        m_input.y = stickCurrentDeformationVector.magnitude / stickMaxVectorMagnitudePixels;
                    else
                        m_input.y = -stickCurrentDeformationVector.magnitude / stickMaxVectorMagnitudePixels;
                }
                else
                {
                    //report the stick deformation in percentage relative to its maximum value
                    m_input = stickCurrentDeformationVector / stickMaxVectorMagnitudePixels;
                }
            }
        }
    }
    


    /// <summary>
    /// Report that the pointer is touching.
    /// </summary>
    /// <param name="data">Data.</param>
    public void onPointerDown(BaseEventData data)
    {
        // Called from an EventTrigger, and the cast fails for event data that is not
        // PointerEventData.
        m_isPointerDown = true;
        m_pointerID = (data as PointerEventData).pointerId;
    }

    /// <summary>
    /// Report that the pointer touch was released.
    /// </summary>
    public void onPointerUp()
    {
        m_isPointerDown = false;

        //flag the stick to lerp back to default position
        m_lerpBack = true;

        // When the stick is kept in place, small values snap to zero so that a near-centre release
        // counts as no input.
        if (m_dontResetStick && m_input.magnitude < m_dontResetStickZeroTreshold)
        {
            m_input = Vector2.zero;
			m_stick.position = m_transform.position;
        }
    }
}
