/*
 * Fans app events out to every analytics backend on this GameObject. ZENRILIA_Analytics keeps a
 * single instance, collects the active AnalyticsEventHandler components in Awake, and subscribes
 * to EventManager events while enabled. It turns each event into a SendEvent, SendPurchaseEvent or
 * SendCheckoutEvent call on each collected handler. Screen changes become Screen_Enter events with
 * a Screen name, and plan-mode and cross-link events carry one parameter each.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base class for one analytics backend. ZENRILIA_Analytics collects the components of this type
/// that sit on its own GameObject.
/// </summary>
public abstract class AnalyticsEventHandler : MonoBehaviour
{
  public abstract void SendEvent(ZENRILIA_Analytics.EventType eventType, Dictionary<string, object> parameters = null, int value = -1);
  public abstract void SendPurchaseEvent(TransactionData transaction);
  public abstract void SendCheckoutEvent(ProductData product);
}


public class ZENRILIA_Analytics : MonoBehaviour
{
  #region Enum
  public enum EventType
  {
    /// <summary>
    /// Screen_Enter is 0 implicitly, so the values run from 0 to 4.
    /// </summary>
    Screen_Enter,
    Visualization_Activate = 1,
    CrossLink_Clicked = 2,
    PlanMode_Started = 3,
    PlanMode_PlanSaved = 4
  }

  /// <summary>
  /// Reaches analytics as the Method parameter of PlanMode_PlanSaved.
  /// </summary>
  public enum PlanSavingMethod
  {
    SaveInApp,
    ShareWithOtherApp,
    ShareWithGallery
  }
  #endregion

  #region Private Variables
  private AnalyticsEventHandler[] m_analyticsHandlers;
  #endregion

  #region MonoBehaviour Functions
  void Awake()
  {
    // A second ZENRILIA_Analytics destroys its own GameObject, including any handlers on it, and
    // skips setup.
    ZENRILIA_Analytics[] analyticsTrackers = FindObjectsOfType<ZENRILIA_Analytics>();
    if (analyticsTrackers.Length > 1)
    {
      Destroy(gameObject);
      return;
    }

    // Handlers disabled at this point are dropped for good; enabling one later does not add it
    // back.
    m_analyticsHandlers = GetComponents<AnalyticsEventHandler>();

    List<AnalyticsEventHandler> handlers = new List<AnalyticsEventHandler>();
    for(int i=0;i<m_analyticsHandlers.Length;i++)
    {
      if (m_analyticsHandlers[i].isActiveAndEnabled)
        handlers.Add(m_analyticsHandlers[i]);
    }

    m_analyticsHandlers = handlers.ToArray();
  }

  void OnEnable()
  {
    // Each registration here has a matching unregister in OnDisable, so a subscription added on
    // only one side stays registered or is never removed.
    EventManager.instance.register<string>("OnCrossLinkClicked", OnCrossLinkClicked);
    EventManager.instance.register<TransactionData>("OnTransactionSuccess", OnTransactionSuccess);
    EventManager.instance.register<ProductData>("OnCheckout", OnCheckout);
    EventManager.instance.register("OnPlanModeStarted", OnPlanModeStarted);
    EventManager.instance.register<PlanSavingMethod>("OnPlanModePlanSaved", OnPlanModePlanSaved);

    EventManager.instance.register<ScreenState.Screen>("OnScreenChanged", OnScreenChanged);
  }

  private void OnScreenChanged(ScreenState.Screen screen)
  {
    // None sends nothing; the RM and OV variants of Settings and OtherApps report the same screen
    // name, and any unlisted screen is ignored.
    switch(screen)
    {
      case ScreenState.Screen.None:
        break;
      case ScreenState.Screen.Loading:
        // The Screen key lets Google_Analytics log a screen view, while Firebase_Analytics logs
        // the value under an empty key name.
        SendEvent(EventType.Screen_Enter, new Dictionary<string, object>() { { "Screen", "Loading" } });
        break;
      case ScreenState.Screen.RegionMap:
        SendEvent(EventType.Screen_Enter, new Dictionary<string, object>() { { "Screen", "Region Map" } });
        break;
      case ScreenState.Screen.Overview3D:
        SendEvent(EventType.Screen_Enter, new Dictionary<string, object>() { { "Screen", "Overview_3d" } });
        break;
      case ScreenState.Screen.Overview2D:
        SendEvent(EventType.Screen_Enter, new Dictionary<string, object>() { { "Screen", "Overview_2d" } });
        break;
      case ScreenState.Screen.Dive:
        SendEvent(EventType.Screen_Enter, new Dictionary<string, object>() { { "Screen", "Dive" } });
        break;
      case ScreenState.Screen.Settings_RM:
      case ScreenState.Screen.Settings_OV:
        SendEvent(EventType.Screen_Enter, new Dictionary<string, object>() { { "Screen", "Settings" } });
        break;
      case ScreenState.Screen.OtherApps_RM:
      case ScreenState.Screen.OtherApps_OV:
        SendEvent(EventType.Screen_Enter, new Dictionary<string, object>() { { "Screen", "OtherApps" } });
        break;
      case ScreenState.Screen.Info_OV:
        SendEvent(EventType.Screen_Enter, new Dictionary<string, object>() { { "Screen", "DiveSiteInfo" } });
        break;

      case ScreenState.Screen.Payment:
        SendEvent(EventType.Screen_Enter, new Dictionary<string, object>() { { "Screen", "Payment" } });
        break;
      case ScreenState.Screen.TermsAndConditions:
        SendEvent(EventType.Screen_Enter, new Dictionary<string, object>() { { "Screen", "TermsAndConditions" } });
        break;
    }
  }

  void Start()
  {

  }

  void OnDisable()
  {
    EventManager.instance.unregister<string>("OnCrossLinkClicked", OnCrossLinkClicked);
    EventManager.instance.unregister<TransactionData>("OnTransactionSuccess", OnTransactionSuccess);
    EventManager.instance.unregister<ProductData>("OnCheckout", OnCheckout);
    EventManager.instance.unregister("OnPlanModeStarted", OnPlanModeStarted);
    EventManager.instance.unregister<PlanSavingMethod>("OnPlanModePlanSaved", OnPlanModePlanSaved);
    EventManager.instance.unregister<ScreenState.Screen>("OnScreenChanged", OnScreenChanged);
  }

  private void OnToggleWater(bool enable)
  {

  }

  private void OnTerrainVisButtonClick()
  {
 
  }

  private void OnDepthVisButtonClick()
  {

  }

  private void OnToggle_3D_2D_view(bool is_2DView)
  {

  }
  #endregion

  #region Event Handlers
  private void OnTransactionSuccess(TransactionData transaction)
  {
    Debug.Log("Logging Purchase Event:\n" + transaction.product.productId + ", " + transaction.product.price + " - Transaction: " + transaction.transactionId);
    SendPurchaseEvent(transaction);
  }

  private void OnCheckout(ProductData product)
  {
    SendCheckoutEvent(product);
  }
  
#region CrossLink

  private void OnCrossLinkClicked(string appId)
  {
    SendEvent(EventType.CrossLink_Clicked, new Dictionary<string, object>() { { "AppId", appId} });
  }

#endregion

#region Plan Mode
  private void OnPlanModeStarted()
  {
    SendEvent(EventType.PlanMode_Started);
  }

  private void OnPlanModePlanSaved(PlanSavingMethod method)
  {
    // The method is stored as the enum value, so Firebase_Analytics sends its name as a string and
    // Google_Analytics gets a null label.
    SendEvent(EventType.PlanMode_PlanSaved, new Dictionary<string, object>() { { "Method", method } });
  }

#endregion
  #endregion

  #region Private Functions
  private void SendEvent(EventType eventType, Dictionary<string, object> parameters = null, int value = -1)
  {
    // Handlers enumerate the dictionary, so events without parameters get an empty one instead of
    // null.
    if (parameters == null)
      parameters = new Dictionary<string, object>();

    for (int i = 0; i < m_analyticsHandlers.Length; i++)
    {
      // Unity's null check is also true for a handler destroyed after Awake, so such a handler is
      // skipped.
      if (m_analyticsHandlers[i] == null)
        continue;

      // Only the GameObject's own active flag is checked; a handler whose component was disabled
      // after Awake is still called.
      if (!m_analyticsHandlers[i].gameObject.activeSelf)
        continue;

      // value reaches each handler, but the Firebase, Google and Unity handlers ignore it.
      m_analyticsHandlers[i].SendEvent(eventType, parameters, value);
    }
  }

  private void SendPurchaseEvent(TransactionData transaction)
  {
    // Same null and activeSelf filtering as SendEvent.
    for (int i = 0; i < m_analyticsHandlers.Length; i++)
    {
      if (m_analyticsHandlers[i] == null)
        continue;

      if (!m_analyticsHandlers[i].gameObject.activeSelf)
        continue;

      m_analyticsHandlers[i].SendPurchaseEvent(transaction);
    }
  }

  private void SendCheckoutEvent(ProductData product)
  {
    for (int i = 0; i < m_analyticsHandlers.Length; i++)
    {
      if (m_analyticsHandlers[i] == null)
        continue;

      if (!m_analyticsHandlers[i].gameObject.activeSelf)
        continue;

      m_analyticsHandlers[i].SendCheckoutEvent(product);
    }
  }
  #endregion
}
