/*
 * Controls the overview menu: a container panel holding tabs for settings, dive-site info, other
 * apps, hotspots and FAQ, switched by toggles in one ToggleGroup. Toggle callbacks call the
 * OpenPanel_ methods, which go through TogglePanel. While the menu is closed, a tab opens the menu
 * and restores the remembered tab instead of switching. Each opened tab fires OnEnterPanel with
 * its name, and ShowPanel repeats that name on reopening and fires OnToggleOverviewMenu. Awake
 * hides every panel, so the menu starts closed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class OverviewTabs : MonoBehaviour {
	public GameObject m_infoPanel;
	public GameObject m_settingsPanel;
	public GameObject m_diveSiteInfoPanel;
	public GameObject m_otherAppsPanel;
	public GameObject m_hotspotsPanel;
	public GameObject m_faqPanel;
	public ToggleGroup m_tabToggleGroup;
	public Toggle m_settingsToggle;
	public Toggle m_diveSiteInfoToggle;
	public Toggle m_otherAppsToggle;
	public Toggle m_hotspotsToggle;
	public Toggle m_faqToggle;

	[Space(10)]
	public Toggle m_menuToggle;

	/// <summary>
	/// Name of the most recently opened tab, sent again by ShowPanel; it is null until a tab opens.
	/// </summary>
	string m_lastOpenedPanel;
	/// <summary>
	/// Toggle that was on after the latest tab switch, used to restore that tab when the menu
	/// reopens or all toggles go off.
	/// </summary>
	Toggle m_activeToggle;

	void Awake() {
		m_infoPanel.SetActive(false);
		m_settingsPanel.SetActive(false);
		m_diveSiteInfoPanel.SetActive(false);
		m_otherAppsPanel.SetActive(false);
		m_hotspotsPanel.SetActive(false);
		m_faqPanel.SetActive(false);
	}

	void Start () {}

	void Update() {
		// While the menu is open, the back button closes it through the menu toggle.
		if (m_infoPanel.activeSelf && InputManager.instance.isBackPressed()) {
			m_menuToggle.isOn = false;
		}
	}

	void OnEnable() {
		EventManager.instance.register<Hotspot2>("OnHotspot3dClicked", OnHotspot3dClicked);
	}

	void OnDisable() {
		EventManager.instance.unregister<Hotspot2>("OnHotspot3dClicked", OnHotspot3dClicked);
	}

	void OnHotspot3dClicked(Hotspot2 hotspot) {
		
	}


	/// <summary>
	/// Opens the menu on the dive-site info tab, then scrolls its hotspot list to the item whose id
	/// matches this hotspot.
	/// </summary>
	public void OpenPanel_Info(Reef.Hotspot hotspot, bool openPanel = true) {
		
		m_menuToggle.isOn = true;

		m_diveSiteInfoToggle.isOn = true;

		// hotspotlist is in the info panel view
		ScrollRect scrollRect = m_diveSiteInfoPanel.transform.GetComponentInChildren<ScrollRect>();
		// Depends on the hierarchy: the first child of the scroll rect's first child is the
		// content that holds ReefInfoPanel.
		RectTransform panel = scrollRect.transform.GetChild(0).GetChild(0).GetComponent<RectTransform>();
		ReefInfoPanel reefInfo = panel.gameObject.GetComponent<ReefInfoPanel>();

		UI_HotspotListItem target = reefInfo.m_hotspotList.FindItem(hotspot.id);
		RectTransform targetRect = target.GetComponent<RectTransform>();
		ScrollTo(scrollRect, panel, targetRect);
	}

	public void ScrollTo(ScrollRect scrollRect, RectTransform contentPanel, RectTransform target) {
		// Forces a layout pass, so the positions read below reflect the current layout.
		Canvas.ForceUpdateCanvases();
		// Both positions are taken in the scroll rect's local space, and the content is shifted by
		// their difference, e.g. content at 0,0 and target at 0,-300 gives anchoredPosition 0,300.
		Vector2 position = (Vector2)scrollRect.transform.InverseTransformPoint(contentPanel.position)
			- (Vector2)scrollRect.transform.InverseTransformPoint(target.position);
		contentPanel.anchoredPosition = position;
	}

	/// <summary>
	/// Each call passes through TogglePanel, so while the menu is closed these calls only run
	/// ShowPanel(false).
	/// </summary>
	void CloseAllButInfoPanel() {
		OpenPanel_Hotspots(false);
		OpenPanel_Settings(false);
		OpenPanel_OtherApps(false);
		OpenPanel_FAQ(false);
	}

	public void ShowPanel(bool enable) {
		// Reopening the container does not go through the OpenPanel_ methods, so the last tab name
		// is reported here instead.
		if (enable && m_lastOpenedPanel != null) {
			EventManager.instance.fire<string>("OnEnterPanel", m_lastOpenedPanel);
		}
		m_infoPanel.SetActive(enable);
		
		// If no tab is on, the dive-site info tab becomes the default.
		if (enable && !m_tabToggleGroup.AnyTogglesOn()) {
			m_diveSiteInfoToggle.isOn = true;
		}

		EventManager.instance.fire("OnToggleOverviewMenu", enable);
	}

	public void OpenPanel_Settings(bool enable) {
		TogglePanel(m_settingsPanel, enable);
		if (enable) {
			m_lastOpenedPanel = "Settings";
			EventManager.instance.fire<string>("OnEnterPanel", m_lastOpenedPanel);
		}
	}

	public void OpenPanel_Info(bool enable) {
		TogglePanel(m_diveSiteInfoPanel, enable);
		if (enable) {
			m_lastOpenedPanel = "DiveSiteInfo";
			EventManager.instance.fire<string>("OnEnterPanel", m_lastOpenedPanel);
		}
	}

	public void OpenPanel_OtherApps(bool enable) {
		TogglePanel(m_otherAppsPanel, enable);
		if (enable) {
			m_lastOpenedPanel = "OtherApps";
			EventManager.instance.fire<string>("OnEnterPanel", m_lastOpenedPanel);
		}
	}

	public void OpenPanel_FAQ(bool enable) {
		TogglePanel(m_faqPanel, enable);
		if (enable) {
			m_lastOpenedPanel = "FAQ";
			EventManager.instance.fire<string>("OnEnterPanel", m_lastOpenedPanel);
		}
	}

	public void OpenPanel_Hotspots(bool enable) {
		TogglePanel(m_hotspotsPanel, enable);
		if (enable) {
			m_lastOpenedPanel = "Hotspots";
			EventManager.instance.fire<string>("OnEnterPanel", m_lastOpenedPanel);
		}
	}

	void TogglePanel(GameObject panel, bool enable) {
		// While the menu is closed, selecting a tab opens the menu and restores the last active
		// tab, if one was recorded yet, instead of switching panels.
		if (!m_infoPanel.activeSelf) {
			ShowPanel(enable);
			if (m_activeToggle != null) {
				m_tabToggleGroup.NotifyToggleOn(m_activeToggle);
			}
			return;
		}

		// With the menu open and every toggle off, the remembered toggle is switched back on
		// instead of hiding the panel, so one tab stays selected.
		if (!m_tabToggleGroup.AnyTogglesOn()) {
			m_activeToggle.isOn = true;
		} else {
			panel.SetActive(enable);
		}

		// The first active toggle in the group is remembered as the current tab.
		IEnumerator<Toggle> activeToggles = m_tabToggleGroup.ActiveToggles().GetEnumerator();
		activeToggles.MoveNext();
		m_activeToggle = activeToggles.Current;
	}
}
