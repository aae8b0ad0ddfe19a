/*
 * Tints a Graphic with one of two colors to match a Toggle. It syncs once at Start and again on
 * every value change of the Toggle.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_ToggleColor : MonoBehaviour
{
	public Toggle m_toggle;

	public Graphic m_graphic;

	public Color m_active;

	public Color m_inactive = Color.white;

	private bool m_state;

	private void Start()
	{
		m_toggle.onValueChanged.AddListener(OnClick);
		SetState(m_toggle.isOn);
	}

	private void OnClick(bool active)
	{
		SetState(active);
	}

	public void SetState(bool active)
	{
		m_state = active;
		if (active)
		{
			m_graphic.color = m_active;
		}
		else
		{
			m_graphic.color = m_inactive;
		}
	}

	/// <summary>
	/// Flips only the stored state and the color. The Toggle's own isOn is left unchanged.
	/// </summary>
	public void ToggleState()
	{
		SetState(!m_state);
	}
}
