/*
 * Writes the device's current location, as text, into a label every frame.
 */
using UnityEngine;

public class SetDeviceLocation : MonoBehaviour 
{
	public UnityEngine.UI.Text m_label;
	public DeviceGpsLocation m_device;

	void Start () {
	
	}
	
	void Update () {
		m_label.text = m_device.m_location.ToString();
	}
}
