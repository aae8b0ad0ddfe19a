/*
 * Shows two god-ray meshes only while the water is on, the camera may dive, it is inside the water
 * trigger, and the view is not 2D. Each LateUpdate keeps them centered at height 50 above the
 * camera's x and z. Their tints crossfade along a sine whose phase advances with time and with
 * camera movement. The meshes turn slowly in opposite directions, plus a shared turn driven by
 * sideways camera motion.
 */
using UnityEngine;

public class Godrays : MonoBehaviour {

    [SerializeField]
    private Transform m_godRay_0;
    private GameObject m_godRayGO_0;
    private Material m_godRayMat_0;

    [SerializeField]
    private Transform m_godRay_1;
    private GameObject m_godRayGO_1;
    private Material m_godRayMat_1;

    private WaterLook m_waterLook;

    private float m_transitionSpeed = 2;
    private float m_rotationSpeed = 1;

    private Transform m_transform;
    private Vector3 m_lastPos;
    private float m_modifiedTime;

    private void Awake() {
        m_waterLook = FindObjectOfType<WaterLook>();

        m_godRayGO_0 = m_godRay_0.gameObject;
        m_godRayGO_1 = m_godRay_1.gameObject;

        // .material gives each renderer its own copy, so the tint changes here affect only these
        // two rays.
        m_godRayMat_0 = m_godRay_0.GetComponent<MeshRenderer>().material;
        m_godRayMat_1 = m_godRay_1.GetComponent<MeshRenderer>().material;

        m_transform = transform;
        m_lastPos = m_transform.position;
    }

	private void Start () {
		
	}

	private void LateUpdate () {
        bool isUnderwater = m_waterLook.isWaterOn && m_waterLook.isAllowedToDive() && m_waterLook.IsInsideWaterTrigger && MainCameraManager.instance.cameraState != MainCameraManager.State.VIEW_2D;

        if(isUnderwater) {
            if(!m_godRayGO_0.activeSelf) m_godRayGO_0.SetActive(true);
            if(!m_godRayGO_1.activeSelf) m_godRayGO_1.SetActive(true);

            Vector3 camPos = MainCameraManager.instance.currentMainCameraTransform.position;
            m_transform.position = new Vector3(camPos.x, 50, camPos.z);

            Vector3 difVec = m_transform.position - m_lastPos;

            // The phase grows 2 radians per second plus 0.165 per meter moved. The sine is mapped
            // to 0..1 and becomes ray 0's alpha, with its complement as ray 1's, so the two alphas
            // always sum to 1.
            m_modifiedTime += Time.deltaTime * m_transitionSpeed + difVec.magnitude * 0.165f;
            float sineVal = Mathf.Sin(m_modifiedTime);
            sineVal = (1 + sineVal) * 0.5f;

            m_godRayMat_0.SetColor("_TintColor", new Color(1, 1, 1, sineVal));
            m_godRayMat_1.SetColor("_TintColor", new Color(1, 1, 1, 1-sineVal));

            m_godRay_0.rotation *= Quaternion.Euler(0, Time.deltaTime * m_rotationSpeed, 0);
            m_godRay_1.rotation *= Quaternion.Euler(0, -Time.deltaTime * m_rotationSpeed, 0);

            Vector3 horizDif = Vector3.Project(difVec, MainCameraManager.instance.currentMainCameraTransform.right);
            float dotVal = Vector3.Dot(horizDif, MainCameraManager.instance.currentMainCameraTransform.right);
            // Motion toward the camera's right (positive dot) turns both rays by -1 degree per
            // meter; motion to the left turns them by +1.
            float rotDir = -1;
            if(dotVal < 0) rotDir = 1;

            m_godRay_0.rotation *= Quaternion.Euler(0, rotDir * horizDif.magnitude * m_rotationSpeed, 0);
            m_godRay_1.rotation *= Quaternion.Euler(0, rotDir * horizDif.magnitude * m_rotationSpeed, 0);

            // Updated only on underwater frames.
            m_lastPos = m_transform.position;
        } else {
            if(m_godRayGO_0.activeSelf) m_godRayGO_0.SetActive(false);
            if(m_godRayGO_1.activeSelf) m_godRayGO_1.SetActive(false);
        }
    }
}
