/*
 * Tour version of the depth tooltip. Each frame it raycasts from the mouse against the
 * DetailTerrain layer and, on a hit, writes the depth in the user's unit, moves the label to the
 * mouse and moves a world-canvas cursor image to the hit point. On a miss the label and cursor
 * keep their last values. Visibility is only switched through SetEnabled, starting from the
 * inspector value of m_enabled at Start. The unit symbol is merged into the format in Awake and
 * again on each unit-change event.
 */
using System;
using VelreLio;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A tour variant of the depth tooltip. It shows -y as the depth in the user's unit, so y = -8
/// reads "8.0m".
/// </summary>
public class MouseOverTour : MonoBehaviour
{
    /// <summary>
    /// Records each child graphic's enabled state at Start, so enabling restores those states.
    /// </summary>
    [Serializable]
    public class GraphicState
    {
        public Graphic m_graphic;
        public bool m_enabled;
    }

    public Text m_label;
    public Image m_cursorImage;
    public string m_labelFormat = "{0:f1}<unit>";
    string m_labelFormatUnit;
    public bool m_enabled;

    Canvas m_canvas;
    RectTransform transform;
    Rect m_canvasRect;
    GraphicState[] m_graphics;

    void Start()
    {
        transform = GetComponent<RectTransform>();
        m_canvas = GetComponentInParent<Canvas>();

        var graphics = GetComponentsInChildren<Graphic>();
        m_graphics = new GraphicState[graphics.Length];

        for (int i = 0; i < graphics.Length; ++i)
        {
            Graphic graph = graphics[i];
            m_graphics[i] = new GraphicState { m_graphic = graphics[i], m_enabled = graph.enabled };
        }

        // The cursor is moved under the world canvas and given a fixed small scale and a layer of
        // its own.
        m_cursorImage.transform.SetParent(OverviewReferences.refs.m_worldUiCanvas.transform);
        m_cursorImage.gameObject.layer = (int)FableLayers.WaterSurfaceEditing;
        m_cursorImage.transform.localScale = new Vector3(0.03f, 0.03f, 1);

        // Applies the inspector value, so the tooltip can start hidden.
        SetEnabled(m_enabled);
    }

    public void SetEnabled(bool enable)
    {
        foreach (GraphicState state in m_graphics)
        {
            state.m_graphic.enabled = enable ? state.m_enabled : false;
        }

        m_enabled = enable;
    }

    void Awake()
    {
        if (m_label == null)
        {
            m_label = GetComponent<Text>();
        }

        m_label.text = string.Empty;

        // Builds the format before OnEnable registers for changes, so a unit already set is used
        // at once.
        onDistanceUnitChanged();
    }

    void OnEnable()
    {
        EventManager.instance.register("OnDistanceUnitChanged", onDistanceUnitChanged);
    }

    void OnDisable()
    {
        EventManager.instance.unregister("OnDistanceUnitChanged", onDistanceUnitChanged);
    }

    void onDistanceUnitChanged()
    {
        // Until the user's unit is set (a reef loaded before start-up ends), the unit event sets the format.
        if (AppSettings.instance.Localization.UserDistanceUnit != null) m_labelFormatUnit = m_labelFormat.Replace("<unit>", AppSettings.instance.Localization.UserDistanceUnit.UnitSymbol);
    }

    void Update()
    {
        Ray ray = MainCameraManager.instance.CurrentMainCamera.ScreenPointToRay(InputManager.instance.mousePosition);
        RaycastHit hitInfo;
        int layerMask = 1 << LayerMask.NameToLayer("DetailTerrain");

        if (Physics.Raycast(ray, out hitInfo, float.MaxValue, layerMask))
        {
            // Unlike the depth tooltip, every hit is shown, with no above-water check.
            m_label.text = string.Format(m_labelFormatUnit, AppSettings.instance.Localization.UserDistanceUnit.FromSiUnits(-hitInfo.point.y));

            m_canvasRect = m_canvas.pixelRect;
            // Offsets from the canvas centre: the mouse at (960, 540) on a 1920 by 1080 canvas
            // gives (0, 0).
            transform.anchoredPosition = InputManager.instance.mousePosition - new Vector3(m_canvasRect.width / 2, m_canvasRect.height / 2, 0);

            m_cursorImage.transform.position = hitInfo.point;
        }

        // Runs even on a miss, so the cursor keeps facing the world camera as it moves.
        m_cursorImage.transform.rotation = Quaternion.LookRotation(OverviewReferences.refs.m_worldUiCanvas.worldCamera.transform.forward, OverviewReferences.refs.m_worldUiCanvas.worldCamera.transform.up);
    }

}
