/*
 * Shows the reef's minimum and maximum water temperature in a chosen temperature unit. It
 * refreshes on enable, or at scene initialization if the scene is not ready yet, and again when
 * the unit-changed event passes a new unit.
 */
using UnityEngine;
using UnityEngine.UI;

public class TemperatureTable : MonoBehaviour
{
    public Text m_Min;
    public Text m_Max;

    void Awake()
    {
       // Cleared so the fields show nothing until the first UpdateTextContent writes them.
       m_Min.text = string.Empty;

       m_Max.text = string.Empty;

       
    }

    private void Start()
    {
       
    }

    private void OnEnable()
    {
        // Registered while enabled and removed in OnDisable, so a hidden table ignores unit
        // changes.
        EventManager.instance.register<UnitUtil.TemperatureUnit>("OnTemperatureUnitChanged",
            onTemperatureUnitChange);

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
        EventManager.instance.unregister<UnitUtil.TemperatureUnit>("OnTemperatureUnitChanged",
            onTemperatureUnitChange);
    }

    public void onTemperatureUnitChange(UnitUtil.TemperatureUnit unit)
    {
        Debug.LogWarning("OnTemperatureUnitChanged");
        UpdateTextContent(unit);
    }

    #region public-functions
    /// <summary>
    /// updates text of temperature values
    /// </summary>
    public void UpdateTextContent(UnitUtil.TemperatureUnit unit = null)
    {
        Reef reef = ReefInfo.instance.m_reef;

        // With no unit passed, the user's stored unit is used; the event handler passes the new
        // unit explicitly.
        if (unit == null)
        {
            unit = AppSettings.instance.Localization.UserTemperatureUnit;
        }
        
        // Converts from the unit the reef data is stored in to the target unit, then appends a
        // space and the unit's symbol.
        m_Min.text = UnitUtil.ConvertUnit(reef.temperatureUnit, unit, reef.temperature.min) + " " + unit.UnitSymbol;
        m_Max.text = UnitUtil.ConvertUnit(reef.temperatureUnit, unit, reef.temperature.max) + " " + unit.UnitSymbol;
    }
    #endregion
}
