/**
 * SETUP:
 * Attach to the overview scene in the master.
 */

using UnityEngine;

/// <summary>
/// Singleton holding the overview's loading phase. It moves from LOADING to MAIN when the scene
/// reports that it has been initialised.
/// </summary>
public class OverviewState : MonoBehaviour
{
    public enum State
    {
        LOADING = 0,
        MAIN
    }

    /// <summary>
    /// Starts as LOADING, the enum's zero value, without firing the change event.
    /// </summary>
    private State m_state;

    #region Properties
    /// <summary>
    /// Every assignment fires `"OnOverviewStateChanged"` with the new value, even when the value is
    /// unchanged.
    /// </summary>
    public State state
    {
        get { return m_state; }
        set
        {
            m_state = value;
            EventManager.instance.fire("OnOverviewStateChanged", m_state);
        }
    }
    #endregion

    #region Singleton
    public static OverviewState instance
    {
        get { return SingletonBehaviour<OverviewState>.instance; }
    }

    #endregion

    #region Monobehaviour Functions

    void Awake()
    {
        SingletonBehaviour<OverviewState>.instance = this;
    }

    void OnEnable()
    {
        EventManager.instance.register("OnSceneInitialized", onSceneIsInitialized);
    }

    void OnDisable()
    {
        EventManager.instance.unregister("OnSceneInitialized", onSceneIsInitialized);
    }

    // Use this for initialization
    void Start()
    {
    }

    #endregion

    #region Eventsystem
    void onSceneIsInitialized()
    {
        // Assigns through the property so listeners are notified.
        state = State.MAIN;
    }
    #endregion
}
