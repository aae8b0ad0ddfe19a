using System.Linq;
using UnityEngine;
using UnityEngine.Events;


/// <summary>
/// Attach this Script to a GameObject with a Transform (only works with meshes as of now 13.02.14)
/// Adjusts the scales of the attached GameObjects to have approx the same size at different distances 
/// 
/// Usage: Attach script to a gameobject that contains a Transform Component.
/// If the transform is not near values limit scaling will be used (defined by m_minDist)
/// The far the camera goes away from the transform the more the scale will be reduced 
/// m_downScaleFactor defines the distance range in which the scaling has to occur
/// (this seems silly but Unity has no scale clipping values??)
/// 
/// </summary>
public class ScaleToCameraDistBehaviour : MonoBehaviour {

    /// <summary>
    /// inits the Transform components for the behaviour
    /// </summary>
    private Transform m_transform;
    /// <summary>
    /// Scale taken in Awake. Every frame computes from this, so changes do not pile up.
    /// </summary>
    private Vector3 m_defaultScale;
    /// <summary>
    /// distance below which the transform gets downscaled
    /// </summary>
    [SerializeField, Range(0f, 100f)]
    private float m_minDist = 33;
    /// <summary>
    /// Init the scaling values for the process of harmonical up-/downscaling
    /// if downscaling the transform gets harmonicaly be less visible until it gets zero
    /// if upscaling the transform gets smaller >> scales linear with factor x // m_upscaleFakctor
    /// </summary>
    [SerializeField]
    private float m_downScaleFactor = 0.55f;
    private float m_upScaleFactor = 0.005f;

    /// <summary>
    /// some special scaling for the Mini-Map (ortho-projection)
    /// </summary>
    private float m_minDistOrtho = 10;
    private float m_upScaleFactorOrtho = 0.01f;

    void Awake()
    {
        m_transform = transform;
        m_defaultScale = m_transform.localScale;
    }
    
	// Use this for initialization
	void Start ()
    {
	}
	
	// Update is called once per frame
	void Update ()
    {
        // 3D or dive mode
        if (MainCameraManager.instance.cameraState == MainCameraManager.State.VIEW_3D ||
             MainCameraManager.instance.cameraState == MainCameraManager.State.DIVEMODE)
        {
            // Calc the dist to attached Transform
            float dist = (MainCameraManager.instance.currentMainCameraTransform.position - m_transform.position).magnitude;
            // if Distance is smaller then some threshold decrease scale
            if (dist < m_minDist)
            {
                // Shrinks linearly inside m_minDist and reaches zero at
                // m_minDist*(1-m_downScaleFactor). With 33 and 0.55 that is a distance of about
                // 14.85.
                m_transform.localScale = m_defaultScale - (m_defaultScale * (1f / (m_minDist * m_downScaleFactor)) * (m_minDist - dist));
                
                // exeption case: negative scale will flip the object around the local z axis >> no good
                if (m_transform.localScale.x < 0)
                {
                    m_transform.localScale = Vector3.zero;
                }
            }
            else
            {
                // if distance to large then up scale
                m_transform.localScale = m_defaultScale + ((dist - m_minDist) * m_upScaleFactor * new Vector3(1f, 1, 1));
            }
        }
        // ortho mode
        else
        {
            // calc camera size and scale "linear"
            float dist = MainCameraManager.instance.CurrentMainCamera.orthographicSize;
            // In the orthographic view, the camera's orthographicSize stands in for distance, with
            // 0.01 added per unit above 10.
            m_transform.localScale = m_defaultScale + ((dist - m_minDistOrtho) * m_upScaleFactorOrtho * new Vector3(1f, 1f, 1f));
        }
    }


}
