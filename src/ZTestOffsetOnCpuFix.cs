/*
 * Each late update, places the object one unit from its starting position. In 3D and dive views it
 * moves toward the main camera; in other views it moves straight up.
 */
using UnityEngine;

public class ZTestOffsetOnCpuFix : MonoBehaviour {

    private Transform m_transform;
    private Vector3 m_defaultPosition;
    // Use this for initialization
    void Awake () {
        m_transform = this.transform;
        // Captured once; each frame starts again from this value, so the offsets never add up.
        m_defaultPosition = m_transform.position;
    }
    
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void LateUpdate () {
        // 3D checken
        if (MainCameraManager.instance.cameraState == MainCameraManager.State.VIEW_3D ||
            MainCameraManager.instance.cameraState == MainCameraManager.State.DIVEMODE)
        {
            Vector3 pointToCamDir = MainCameraManager.instance.currentMainCameraTransform.position - m_defaultPosition;
            pointToCamDir.Normalize();
            // The normalized direction makes the offset exactly one unit at any camera distance.
            m_transform.position = m_defaultPosition + (pointToCamDir * 1);
        }
        else
        {
            m_transform.position = m_defaultPosition + (Vector3.up * 1);
        }
    }
}
