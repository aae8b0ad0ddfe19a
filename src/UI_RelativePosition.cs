/*
 * Keeps a RectTransform placed beside a target rect every frame. If the target is inactive, Update
 * walks the chain of targets' own targets until it finds an active one. Vertical and horizontal
 * anchors are applied independently, each moving only its own axis, and the offsets widen the gap
 * or shift the centered position. Initialization in Awake caches the target data the walk reads
 * and first initializes the target's own component. Setting relativeAnchorTarget repeats that
 * initialization.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_RelativePosition : MonoBehaviour
{
    public enum AnchorVertical { NONE, TOP, BOTTOM, CENTER };
    public enum AnchorHorizontal { NONE, LEFT, RIGHT, CENTER };
    
    [SerializeField]
    private RectTransform m_relativeAnchorTarget;
    public RectTransform relativeAnchorTarget
    {
        get
        {
            return m_relativeAnchorTarget;
        }
        set
        {
            // Initialization is redone so the cached target object and the target's component
            // match the new target.
            m_relativeAnchorTarget = value;
            reinitialize();
        }
    }
    /// <summary>
    /// Cached from the target in tryInit; Update follows these from target to target.
    /// </summary>
    private GameObject m_relativeAnchorTargetGO;
    private UI_RelativePosition m_relativeAnchorTarget_RelativePosition;

    [SerializeField]
    private AnchorVertical m_anchorVertical;
    public AnchorVertical anchorVertical
    {
        get
        {
            return m_anchorVertical;
        }
        set
        {
            m_anchorVertical = value;
        }
    }

    [SerializeField]
    private AnchorHorizontal m_anchorHorizontal;
    public AnchorHorizontal anchorHorizontal
    {
        get
        {
            return m_anchorHorizontal;
        }
        set
        {
            m_anchorHorizontal = value;
        }
    }

    [SerializeField]
    private float m_verticalOffset;
    public float verticalOffset
    {
        get
        {
            return m_verticalOffset;
        }
        set
        {
            m_verticalOffset = value;
        }
    }
    [SerializeField]
    private float m_horizontalOffset;
    public float horizontalOffset
    {
        get
        {
            return m_horizontalOffset;
        }
        set
        {
            m_horizontalOffset = value;
        }
    }

    private RectTransform m_rectTransform;
    private UI_RelativePosition m_relativePosition;
    private bool m_isInit = false;
    private Canvas m_canvas;
    
    void Awake()  // Called earlier than Start()
    {
        m_canvas = transform.GetComponentInParent<Canvas>();
        tryInit();
    }

    /// <summary>
    /// Clears the flag so tryInit runs again, then repeats Awake, which also looks up the Canvas
    /// again.
    /// </summary>
    private void reinitialize()
    {
        m_isInit = false;
        Awake();
    }

    /// <summary>
    /// Initializes this component once, then its target's component, so a chain of targets is set
    /// up before Update reads the cached fields.
    /// </summary>
    private void tryInit()
    {
        if (!m_isInit)
        {
            // Set first, so two rects that target each other stop at the one already started.
            m_isInit = true;
            m_rectTransform = GetComponent<RectTransform>();
            m_relativePosition = this;
            if (m_relativeAnchorTarget != null)
            {
                m_relativeAnchorTargetGO = m_relativeAnchorTarget.gameObject;
                m_relativeAnchorTarget_RelativePosition = m_relativeAnchorTarget.GetComponent<UI_RelativePosition>();
                if (m_relativeAnchorTarget_RelativePosition != null)
                {
                    m_relativeAnchorTarget_RelativePosition.tryInit();
                }
            }
        }
    }

    void Start()
    {

    }

    void Update()
    {
        if (m_relativeAnchorTarget != null)
        {
            // Stops at the first target whose object is active itself. Past an inactive target,
            // the walk moves to that target's own target if it has one; otherwise it stops at the
            // inactive one.
            UI_RelativePosition relativeAnchorOwnerController = m_relativePosition;
            while ((relativeAnchorOwnerController.m_relativeAnchorTargetGO != null))
            {
                if (relativeAnchorOwnerController.m_relativeAnchorTargetGO.activeSelf)
                {
                    break;
                }
                else if (relativeAnchorOwnerController.m_relativeAnchorTarget_RelativePosition != null)
                {
                    if (relativeAnchorOwnerController.m_relativeAnchorTarget_RelativePosition.m_relativeAnchorTarget != null)
                    {
                        relativeAnchorOwnerController = relativeAnchorOwnerController.m_relativeAnchorTarget_RelativePosition;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }

            RectTransform relativeAnchorOwner = relativeAnchorOwnerController.m_relativeAnchorTarget;
            GameObject relativeAnchorOwner_GO = relativeAnchorOwnerController.m_relativeAnchorTargetGO;
            // If the walk ended on an inactive target, the rect stays where it is this frame.
            if (relativeAnchorOwner_GO.activeSelf)
            {
                #region vertical
                // Positions are divided by the canvas scale factor to match rect sizes, then
                // multiplied back. For BOTTOM, a target at y 500 with height 100 and pivot 0.5 has
                // its bottom at 450. A 40-high rect with pivot 0.5 goes to 430, and an offset of
                // 10 makes it 420.
                if (m_anchorVertical == AnchorVertical.BOTTOM)
                {
                    m_rectTransform.position = new Vector3(m_rectTransform.position.x, (((relativeAnchorOwner.position.y / m_canvas.scaleFactor) - (relativeAnchorOwner.rect.height * relativeAnchorOwner.pivot.y) - (m_rectTransform.rect.height * (1f - m_rectTransform.pivot.y)) - m_verticalOffset) * m_canvas.scaleFactor), m_rectTransform.position.z);

                    // Recomputes the rect at once, so the horizontal step works from the new
                    // values.
                    m_rectTransform.ForceUpdateRectTransforms();
                }
                else if (m_anchorVertical == AnchorVertical.TOP)
                {
                    // TOP mirrors BOTTOM from the target's top edge, and a positive offset again
                    // moves away from the target.
                    m_rectTransform.position = new Vector3(m_rectTransform.position.x, (((relativeAnchorOwner.position.y / m_canvas.scaleFactor) + (relativeAnchorOwner.rect.height * (1f - relativeAnchorOwner.pivot.y)) + (m_rectTransform.rect.height * m_rectTransform.pivot.y) + m_verticalOffset) * m_canvas.scaleFactor), m_rectTransform.position.z);

                    m_rectTransform.ForceUpdateRectTransforms();
                }
                else if (m_anchorVertical == AnchorVertical.CENTER)
                {
                    // Lines up the two centers: the first two terms give the target's center, and
                    // the third turns it into this rect's pivot position.
                    m_rectTransform.position = new Vector3(m_rectTransform.position.x, (((relativeAnchorOwner.position.y / m_canvas.scaleFactor) - (relativeAnchorOwner.rect.height * (relativeAnchorOwner.pivot.y - 0.5f)) - (m_rectTransform.rect.height * (0.5f - m_rectTransform.pivot.y)) + m_verticalOffset) * m_canvas.scaleFactor), m_rectTransform.position.z);

                    m_rectTransform.ForceUpdateRectTransforms();
                }
                #endregion

                #region horizontal
                if (m_anchorHorizontal == AnchorHorizontal.LEFT)
                {
                    // As in the vertical case, the x math is done in canvas units and then scaled
                    // back. The target's left edge minus this rect's right part gives a position
                    // left of the target.
                    m_rectTransform.position = new Vector3((((relativeAnchorOwner.position.x / m_canvas.scaleFactor) - (relativeAnchorOwner.rect.width * relativeAnchorOwner.pivot.x) - (m_rectTransform.rect.width * (1f - m_rectTransform.pivot.x)) - m_horizontalOffset) * m_canvas.scaleFactor), m_rectTransform.position.y, m_rectTransform.position.z);

                    m_rectTransform.ForceUpdateRectTransforms();
                }
                else if (m_anchorHorizontal == AnchorHorizontal.RIGHT)
                {
                    // RIGHT mirrors LEFT from the target's right edge, and a positive offset again
                    // widens the gap.
                    m_rectTransform.position = new Vector3((((relativeAnchorOwner.position.x / m_canvas.scaleFactor) + (relativeAnchorOwner.rect.width * (1f - relativeAnchorOwner.pivot.x)) + (m_rectTransform.rect.width * m_rectTransform.pivot.x) + m_horizontalOffset) * m_canvas.scaleFactor), m_rectTransform.position.y, m_rectTransform.position.z);

                    m_rectTransform.ForceUpdateRectTransforms();
                }
                else if (m_anchorHorizontal == AnchorHorizontal.CENTER)
                {
                    // Aligns horizontal centers as in the vertical case, and a positive offset
                    // moves the rect right.
                    m_rectTransform.position = new Vector3((((relativeAnchorOwner.position.x / m_canvas.scaleFactor) - (relativeAnchorOwner.rect.width * (relativeAnchorOwner.pivot.x - 0.5f)) - (m_rectTransform.rect.width * (0.5f - m_rectTransform.pivot.x)) + m_horizontalOffset) * m_canvas.scaleFactor), m_rectTransform.position.y, m_rectTransform.position.z);

                    m_rectTransform.ForceUpdateRectTransforms();
                }
                #endregion
            }
        }
    }
}
