using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// visualsizes the currently selected legend option in the overview panel
/// bundles the logic for switching from temperature -> depth -> visibility etc.
/// 
/// contains a list of VisualizationButtons. See class below.
/// </summary>
public class VisualizationSwitcher : MonoBehaviour {
    
    /// <summary>
    /// index of the panel that is visible at start.
    /// </summary>
    public int m_preselectedIndex;

    /// <summary>
    /// color of the upper-left button corner when activated.
    /// </summary>
    public Color m_activeColor;

    /// <summary>
    /// list of all (horizontally stacked) VisualizationButtons within the VisualizationSwitcher
    /// </summary>
    private List<VisualizationButton> m_buttons;

    /// <summary>
    /// scale this set of button in the overview when activated.
    /// </summary>
    public Vector2 m_activeSize = Vector2.one;

    /// <summary>
    /// Wraps one child button. It stores the inactive color and size so Reset can restore them.
    /// </summary>
    private class VisualizationButton
    {
        public Button m_button;

        private Image m_border;
        
        private VisualizationSwitcher m_switcher;

        private RectTransform m_buttonTransform;

        private Color m_inactiveColor;

        private Vector2 m_inactiveSize;

        private Vector2 m_activeSize;

        public VisualizationButton(Image border, Button button, VisualizationSwitcher switcher)
        {
            m_border = border;
            m_button = button;
            m_switcher = switcher;
            m_buttonTransform = m_border.GetComponent<RectTransform>();
            m_inactiveColor = m_border.color;
            m_inactiveSize = m_buttonTransform.sizeDelta;
            // Scales each axis on its own, e.g. 100x40 with activeSize (1.2, 1.5) gives 120x60.
            m_activeSize = new Vector2(m_inactiveSize.x * m_switcher.m_activeSize.x, m_inactiveSize.y * m_switcher.m_activeSize.y);
        }

        public void OnClick()
        {
            // Assigning this first resets every button, so exactly one button is drawn active
            // afterwards.
            m_switcher.ActiveButton = this;
            m_border.color = m_switcher.m_activeColor;
            m_buttonTransform.sizeDelta = m_activeSize;
        }

        public void Reset()
        {
            m_border.color = m_inactiveColor;
            m_buttonTransform.sizeDelta = m_inactiveSize;
        }
    }
    
    private VisualizationButton m_activeButton;

    /// <summary>
    /// setting this resets all visualization-buttons before storing the new active one
    /// </summary>
    private VisualizationButton ActiveButton
    {
        set
        {
            // reset all buttons
            foreach (var button in m_buttons)
            {
                button.Reset();
            }

            m_activeButton = value;
        }
        get
        {
            return m_activeButton;
        }
    }

    // Use this for initialization
    void Awake ()
    {
        m_buttons = new List<VisualizationButton>();

        // bundle up buttons in code-land
        foreach (Transform visualizationButton in transform) {
            // push down layer once to get right border
            var currentButton = new VisualizationButton(
                visualizationButton.GetComponent<Image>(),
                visualizationButton.GetComponentInChildren<Button>(),
                this
            );
            m_buttons.Add(currentButton);

            // set on-click listener in code >> serialisation would not work for all case scenarios in Unity, e.g. prefabs etc.
            currentButton.m_button.onClick.AddListener(currentButton.OnClick);
        }

        // The index has to name an existing child. This throws instead of indexing out of range. A
        // negative index is not checked here.
        if (m_preselectedIndex > m_buttons.Count - 1)
        {
            throw (new Exception("VisualizationSwitcher has only " + m_buttons.Count + " buttons, trying to set default index " + m_preselectedIndex));
        }

        // Marks the preselected button active without a user click.
        m_buttons[m_preselectedIndex].OnClick();
    }

    void Start ()
    {

	}
}
