/*
 * Drives one reef marker on the region map, with a deselected and a selected icon, a dive button,
 * a buy button and a name label. connectCorrespondingReeflistElement wires the two buttons to a
 * reef list element, and the reefName setter lays the buttons out under the name.
 * setAvailabilityState decides which button shows and colors both icon texts. The selected icon
 * can be reparented: callers set setParentState, and Update applies it once and resets it. Awake
 * caches the components the other members read, and Start caches the icon's original ancestors.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_ReefMarker : MonoBehaviour
{
    /// <summary>
    /// A pending reparent request for the selected icon: PARENT puts it back under its original
    /// parent, and PARENTPARENTPARENT moves it three levels above the icon.
    /// </summary>
    public enum SET_PARENT_STATE { NONE, PARENT, PARENTPARENTPARENT };

    [SerializeField]
    private RectTransform m_deselectedIcon;
    public RectTransform deselectedIcon
    {
        get
        {
            return m_deselectedIcon;
        }
    }

    [SerializeField]
    private RectTransform m_selectedIcon;
    public RectTransform selectedIcon
    {
        get
        {
            return m_selectedIcon;
        }
    }
    private Transform m_selectedIconParent;
    /// <summary>
    /// This is the grandparent of the icon's parent, so the icon needs at least three ancestors
    /// when Start runs.
    /// </summary>
    private Transform m_selectedIconParentParentParent;

    [SerializeField]
    private Button m_diveButton;

    [SerializeField]
    private Button m_buyButton;

    private UI_ReeflistElement m_correspondingReeflistElement;
    /// <summary>
    /// Listeners are added without removing earlier ones, so connecting twice makes each click run
    /// the handler twice.
    /// </summary>
    public void connectCorrespondingReeflistElement(UI_ReeflistElement elem)
    {
        m_correspondingReeflistElement = elem;
        m_diveButton.onClick.AddListener(elem.loadReefSimple);
        m_buyButton.onClick.AddListener(elem.activateReefSimple);
    }

    [SerializeField]
    private Text m_name;
    private TextLocalizer m_name_textLocalizer; // lazy init on .reefName setter, hence cannot use RequireComponent
    public string reefName
    {
        get
        {
            return m_name.text;
        }
        set
        {
            m_name.text = value;
            // The null check adds only one TextLocalizer, however often the name is set.
            if (m_name_textLocalizer == null)
            {
                m_name_textLocalizer = m_name.gameObject.AddComponent<TextLocalizer>();
                m_name_textLocalizer.initExternally();
            }

            m_rectTransform.name = value;

            Transform divebutton = m_diveButton.GetComponent<RectTransform>();
            Transform buybutton = m_buyButton.GetComponent<RectTransform>();

            // Puts the dive button's x at the name's x in world space; the anchored shift below
            // starts from there.
            divebutton.position = new Vector3(m_name.transform.position.x, divebutton.position.y, divebutton.position.z);

            RectTransform divebutton_rectTrans = divebutton.GetComponent<RectTransform>();

            // Only the first line stays on screen, while the object name set above keeps the full
            // value.
            if (m_name.text.Contains("\n"))
            {
                m_name.text = m_name.text.Split('\n')[0];
            }

            // Uses the text's natural width, capped at the name rect; text that overflows is also
            // left-aligned.
            float max_buttn_width = m_name.preferredWidth;
            if (max_buttn_width > m_name.rectTransform.rect.width)
            {
                m_name.alignment = TextAnchor.MiddleLeft;
                max_buttn_width = m_name.rectTransform.rect.width;
            }

            // With a name rect 200 wide, a preferredWidth of 120 shifts the button by 100 - 120 =
            // -20. A preferredWidth of 300 is capped to 200 and shifts it by -100.
            divebutton_rectTrans.anchoredPosition = new Vector2(divebutton_rectTrans.anchoredPosition.x + (m_name.rectTransform.rect.width * 0.5f) - max_buttn_width, divebutton_rectTrans.anchoredPosition.y);

            // The buy button shares the dive button's spot, and setAvailabilityState keeps only
            // one of them active.
            buybutton.position = divebutton.position;
        }
    }

    private Color m_availableColor = new Color(0.5176471f, 0.7294118f, 0.007843138f);
    private Color m_notAvailableColor = new Color(1f, 0.7764706f, 0f);

    private GameObject m_deselectedIconGO;
    public GameObject deselectedIconGO {
        get
        {
            return m_deselectedIconGO;
        }
    }
    private GameObject m_selectedIconGO;
    public GameObject selectedIconGO
    {
        get
        {
            return m_selectedIconGO;
        }
    }

    private Text m_selectedIconText;
    private Text m_deselectedIconText;

    private RectTransform m_rectTransform;
    public RectTransform rectTransform
    {
        get
        {
            return m_rectTransform;
        }
    }
    private Transform m_transform;
    public Transform thisTransform
    {
        get
        {
            return m_transform;
        }
    }

    private SET_PARENT_STATE m_setParentState = SET_PARENT_STATE.NONE;
    public SET_PARENT_STATE setParentState {
        get
        {
            return m_setParentState;
        }
        set
        {
            m_setParentState = value;
        }
    }
    
    /// <summary>
    /// Must run before the reefName setter, which needs m_rectTransform. Both icons need a Text
    /// component, and the selected icon starts hidden.
    /// </summary>
    private void Awake()
    {
        m_transform = transform;
        m_rectTransform = GetComponent<RectTransform>();

        m_deselectedIconGO = m_deselectedIcon.gameObject;
        m_selectedIconGO = m_selectedIcon.gameObject;

        m_selectedIconText = m_selectedIcon.GetComponent<Text>();
        m_deselectedIconText = m_deselectedIcon.GetComponent<Text>();
        
        m_selectedIconGO.SetActive(false);
    }
    
    private void Start()
    {
        m_selectedIconParent = m_selectedIcon.transform.parent;
        m_selectedIconParentParentParent = m_selectedIconParent.parent.parent;
    }

    /// <summary>
    /// Restores the parent at once by calling Update directly instead of waiting for the next
    /// frame.
    /// </summary>
    public void disableSelectedIcon()
    {
        m_setParentState = SET_PARENT_STATE.PARENT; //was set as parent in DeselectAllReeflistElements and therefore has to be reversed before UpdateUILayout
        Update();
    }

    /// <summary>
    /// Applies one pending request per call and resets the state to NONE, so each request is
    /// applied once. Start must have run first, so that the cached parents are set.
    /// </summary>
    void Update()
    {
        //workaround to "ArgumentException: SetAsFirstSibling can only be called from the main thread"
        if (m_setParentState == SET_PARENT_STATE.PARENT)
        {
            m_selectedIcon.SetParent(m_selectedIconParent);
            m_setParentState = SET_PARENT_STATE.NONE;
        }
        else if (m_setParentState == SET_PARENT_STATE.PARENTPARENTPARENT)
        {
            m_selectedIcon.SetParent(m_selectedIconParentParentParent);
            m_setParentState = SET_PARENT_STATE.NONE;
        }
    }

    /// <summary>
    /// An available reef shows only the dive button, and an unavailable one only the buy button;
    /// both icon texts take the matching color.
    /// </summary>
    public void setAvailabilityState(bool isReefAvailable)
    {
        if (isReefAvailable)
        {
            m_selectedIconText.color = m_availableColor;
            m_deselectedIconText.color = m_availableColor;
            m_diveButton.gameObject.SetActive(true);
            m_buyButton.gameObject.SetActive(false);
        }
        else
        {
            m_selectedIconText.color = m_notAvailableColor;
            m_deselectedIconText.color = m_notAvailableColor;
            m_diveButton.gameObject.SetActive(false);
            m_buyButton.gameObject.SetActive(true);
        }
    }
}
