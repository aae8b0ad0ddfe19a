/*
 * Shows the terrain depth under the mouse as a screen tooltip plus a 3D cursor on the world
 * canvas. Each frame it raycasts from the mouse against the DetailTerrain layer. On a miss or a
 * hit above y = 0 it hides all child graphics. Otherwise it formats the hit height in the user's
 * unit, places the label at that point's canvas position and turns the cursor toward the world
 * camera. The unit symbol enters the format through OnDistanceUnitChanged, on enable and on the
 * unit event.
 */
using System;
using VelreLio;
using UnityEngine;
using UnityEngine.UI;

public class MouseOverDepth : MouseTool
{
    /// <summary>
    /// Captures each child graphic's enabled state at Start, so SetEnabled(true) restores those
    /// states instead of turning every graphic on.
    /// </summary>
    [Serializable]
    public class GraphicState
    {
        public Graphic m_graphic;
        public bool m_enabled;
    }

    public Text m_label;
    public Transform m_cursorObject;
    /// <summary>
    /// "&lt;unit&gt;" is replaced with the user's unit symbol on enable (once the unit is set) and when the unit changes.
    /// </summary>
    public string m_labelFormat = "{0:f1}<unit>";
    string m_labelFormatUnit;
    public bool m_flipSign = false;
    /// <summary>
    /// Read from m_flipSign only in Awake, so changing the flag later has no effect.
    /// </summary>
    int m_signMultiplier;
    bool m_enabled;

    Camera m_camera;
    Canvas m_canvas;
    /// <summary>
    /// Hides Component.transform; holds the RectTransform fetched in Start.
    /// </summary>
    RectTransform transform;
    RectTransform m_canvasTransform;
    GraphicState[] m_graphics;

    Vector2 m_pointOnCanvas;
    Vector3 m_pointOnScreen;
    Vector3 m_lastPointInWorld;
    bool m_mouseHitSurface;
    bool m_mouseHitOverwaterSurface;
    float m_depthInUnits;

    void Awake()
    {
        if (m_label == null)
        {
            m_label = GetComponent<Text>();
        }

        m_label.text = string.Empty;
        m_signMultiplier = m_flipSign ? -1 : 1;
    }

    void Start()
    {
        transform = GetComponent<RectTransform>();

        m_canvas = GetComponentInParent<Canvas>();
        m_canvasTransform = m_canvas.GetComponent<RectTransform>();
        m_camera = m_canvas.worldCamera;

        var graphics = GetComponentsInChildren<Graphic>();
        m_graphics = new GraphicState[graphics.Length];

        for (int i = 0; i < graphics.Length; i++)
        {
            Graphic graph = graphics[i];
            m_graphics[i] = new GraphicState { m_graphic = graphics[i], m_enabled = graph.enabled };
        }

        // SetParent keeps world scale by default, so the local scale is saved and restored to keep
        // the cursor's inspector size.
        var scale = m_cursorObject.localScale;
        m_cursorObject.SetParent(OverviewReferences.refs.m_worldUiCanvas.transform);
        m_cursorObject.localScale = scale;
    }

    public void SetEnabled(bool enable)
    {
        foreach (GraphicState state in m_graphics)
        {
            state.m_graphic.enabled = enable ? state.m_enabled : false;
        }

        m_enabled = enable;
    }

    void OnEnable()
    {
        EventManager.instance.register<UnitUtil.DistanceUnit>("OnDistanceUnitChanged", OnDistanceUnitChanged);
        // Applies the current unit at once when it is already set; otherwise the format waits for
        // the unit event.
        if (AppSettings.instance.Localization.UserDistanceUnit != null) OnDistanceUnitChanged(AppSettings.instance.Localization.UserDistanceUnit);
    }

    void OnDisable()
    {
        EventManager.instance.unregister<UnitUtil.DistanceUnit>("OnDistanceUnitChanged", OnDistanceUnitChanged);
    }

    void OnDistanceUnitChanged(UnitUtil.DistanceUnit unit)
    {
        m_labelFormatUnit = m_labelFormat.Replace("<unit>", unit.UnitSymbol);
    }

    void Update()
    {
        //does mouse hit a surface?
        Ray ray = MainCameraManager.instance.CurrentMainCamera.ScreenPointToRay(InputManager.instance.mousePosition);
        RaycastHit hitInfo;
        int layerMask = 1 << LayerMask.NameToLayer("DetailTerrain");

        if (Physics.Raycast(ray, out hitInfo, float.MaxValue, layerMask))
        {
            m_mouseHitSurface = true;

            // Hits above the water line at y = 0 count as over water and hide the tooltip.
            m_mouseHitOverwaterSurface = hitInfo.point.y > 0;
        }
        else
        {
            m_mouseHitSurface = false;
            m_mouseHitOverwaterSurface = false;
        }

        //no tooltip needed?
        if (m_mouseHitOverwaterSurface || !m_mouseHitSurface)
        {
            SetEnabled(false);
            return;
        }

        // Only toggles on the transition, so graphics are not rewritten every frame.
        if (!m_enabled) SetEnabled(true);

        //new position to place the object
        if (m_mouseHitSurface && !m_mouseHitOverwaterSurface)
        {
            m_lastPointInWorld = hitInfo.point;
        }

        // Example: a hit at y = -8 gives -8 before unit conversion, or 8 with m_flipSign set.
        m_depthInUnits = AppSettings.instance.Localization.UserDistanceUnit.FromSiUnits(m_signMultiplier * m_lastPointInWorld.y);
        m_label.text = string.Format(m_labelFormatUnit, m_depthInUnits);
        m_cursorObject.position = m_lastPointInWorld;

        m_pointOnScreen = MainCameraManager.instance.CurrentMainCamera.WorldToScreenPoint(m_lastPointInWorld);
        // Converts the screen point into the canvas's local space using the canvas camera.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(m_canvasTransform, m_pointOnScreen, m_camera, out m_pointOnCanvas);
        transform.anchoredPosition = m_pointOnCanvas;

        m_cursorObject.rotation = Quaternion.LookRotation(OverviewReferences.refs.m_worldUiCanvas.worldCamera.transform.forward, OverviewReferences.refs.m_worldUiCanvas.worldCamera.transform.up);
    }
}
