/*
 * Shows the reef's minimum and maximum visibility in a chosen distance unit. It refreshes on
 * enable, or at scene initialization if the scene is not ready yet, and again when the
 * distance-unit event passes a new unit.
 */
using UnityEngine;
using UnityEngine.UI;

public class VisibilityTable : MonoBehaviour
{
    public Text m_Min;
    public Text m_Max;

    void Awake()
    {
       // Cleared so nothing shows until the first UpdateTextContent.
       m_Min.text = string.Empty;
       m_Max.text = string.Empty;
       
    }

    private void Start()
    {
       
    }

    private void OnEnable()
    {
        // Registered only while enabled and removed in OnDisable.
        EventManager.instance.register<UnitUtil.DistanceUnit>("OnDistanceUnitChanged", OnDistanceUnitChanged);

        if(SceneInitializer.instance.isSceneInitialized)
        {
            UpdateTextContent();
        }
        else
        {
            EventManager.instance.register("OnSceneInitialized", OnSceneInitialized);
        }
    }

    void OnSceneInitialized()
    {
        UpdateTextContent();
    }

    private void OnDisable()
    {
        EventManager.instance.unregister("OnSceneInitialized", OnSceneInitialized);
        EventManager.instance.unregister<UnitUtil.DistanceUnit>("OnDistanceUnitChanged", OnDistanceUnitChanged);
    }

    public void OnDistanceUnitChanged(UnitUtil.DistanceUnit unit)
    {
        UpdateTextContent(unit);
    }

    #region public-functions
    /// <summary>
    /// updates text of visibility
    /// </summary>
    public void UpdateTextContent(UnitUtil.DistanceUnit unit = null)
    {
        Reef reef = ReefInfo.instance.m_reef;
        // With no unit passed, the user's stored distance unit is used.
        if(unit == null)
        {
            unit = AppSettings.instance.Localization.UserDistanceUnit;
        }

        // Converts from the reef's stored distance unit to the target unit, then appends a space
        // and the symbol.
        m_Min.text = UnitUtil.ConvertUnit(reef.distanceUnit, unit, reef.visibility.min) + " " + unit.UnitSymbol;
        m_Max.text = UnitUtil.ConvertUnit(reef.distanceUnit, unit, reef.visibility.max) + " " + unit.UnitSymbol;
    }
    #endregion
    
}
