using UnityEngine;

/// <summary>
/// Keeps the object facing the same way as the current main camera each frame.
/// </summary>
public class BillboardBehaviour : MonoBehaviour
{
  private Transform m_transform;

  #region MonoBehaviour Functions
  void Awake()
  {
    m_transform = this.transform;
  }

  // Use this for initialization
  void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
    Transform cameraTransform = MainCameraManager.instance.currentMainCameraTransform;
    // Copying the camera's forward and up makes labels parallel to the view plane rather than
    // pointing at the camera position.
    m_transform.rotation = Quaternion.LookRotation(cameraTransform.forward, cameraTransform.up);
	}
  #endregion
}
