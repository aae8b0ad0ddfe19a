/*
 * Holds an inspector-assigned array of window GameObjects; Awake does nothing with them.
 */
using UnityEngine;

public class OverviewWindows : MonoBehaviour
{
	public GameObject[] m_windows;

	void Awake() {
	}
}
