/*
 * Shows the map scale label in the top-down 2D view. Each frame it converts the top-down camera's
 * orthographic size, divided by a fixed factor, from meters into the user's distance unit. The
 * label starts hidden in 3D or dive mode, and the view toggle event shows or hides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_Scale : MonoBehaviour
{
    private Text m_text;
    private GameObject m_vis;

    private void Awake()
    {
        m_text = transform.Find("Text").GetComponent<Text>();
        m_vis = transform.Find("Vis").gameObject;
    }

    void OnEnable()
    {
        EventManager.instance.register<bool>("OnToggle_3D_2D_view", onToggle_3D_2D_view);
    }

    void OnDisable()
    {
        EventManager.instance.unregister<bool>("OnToggle_3D_2D_view", onToggle_3D_2D_view);
    }

    void Start()
    {
        if (MainCameraManager.instance.cameraState==MainCameraManager.State.VIEW_3D || MainCameraManager.instance.cameraState == MainCameraManager.State.DIVEMODE)
        {
            m_text.gameObject.SetActive(false);
            m_vis.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        if (MainCameraManager.instance.cameraState == MainCameraManager.State.VIEW_2D)
        {
            UnitUtil.DistanceUnit userDistanceUnit = AppSettings.instance.Localization.UserDistanceUnit;
            // For example, an orthographicSize of 19.7 gives 10 meters before conversion, shown as
            // 10.0 plus the unit symbol.
            float userDistanceConv = UnitUtil.ConvertUnit(UnitUtil.DistanceUnit.GetUnit(UnitUtil.DistanceUnit.Type.Meter), userDistanceUnit, (MainCameraManager.instance.mainCameraTopDown.orthographicSize/1.97f), 1);
            m_text.text = string.Format("{0:N1}", userDistanceConv) + " " + userDistanceUnit.UnitSymbol;
        }
    }

    void onToggle_3D_2D_view(bool is_2D_view)
    {
        m_text.gameObject.SetActive(is_2D_view);
        m_vis.gameObject.SetActive(is_2D_view);
    }
}
