/*
 * Moves a selector Transform to the position of any child Toggle whose value changes, whether it
 * turns on or off, and at Awake to any child Toggle that is already on.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_ToggleGroupAdvanced : MonoBehaviour
{
	[SerializeField]
	private Transform m_selector;

	private void Awake()
	{
		Toggle[] toggles = GetComponentsInChildren<Toggle>();
		foreach (Toggle toggle in toggles)
		{
			toggle.onValueChanged.AddListener(delegate
			{
				onToggleChanged(toggle);
			});
			// If several toggles start on, the selector ends at the last one found.
			if (toggle.isOn)
			{
				onToggleChanged(toggle);
			}
		}
	}

	private void Start()
	{
	}

	private void onToggleChanged(Toggle toggle)
	{
		m_selector.position = toggle.transform.position;
	}
}
