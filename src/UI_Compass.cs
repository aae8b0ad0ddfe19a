/*
 * Turns a compass needle each frame by the angle between the camera's heading and the scene's true
 * north, both flattened onto the XZ plane. North is read when the scene is initialized, either on
 * enable or from the "OnSceneInitialized" event. Until then it stays a zero vector.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_Compass : MonoBehaviour {


	public Transform m_compassNeedle;
	private Vector2 m_trueNorthVec;
	private Quaternion m_compassNeedleStartRot;

	void Awake() {
		m_compassNeedleStartRot = m_compassNeedle.rotation;
	}

	void OnEnable() {
        EventManager.instance.register("OnSceneInitialized",onSceneIsInitialized);
        if(SceneInitializer.instance.isSceneInitialized){
			m_trueNorthVec = new Vector2(OverviewSceneIndex.instance.m_truenorth.up.x,OverviewSceneIndex.instance.m_truenorth.up.z);
		}
	}
	
	void OnDisable() {
        EventManager.instance.unregister("OnSceneInitialized",onSceneIsInitialized);
	}
	
	void Start (){
	}

	void Update () {

		Vector2 camForwardVec = new Vector2(MainCameraManager.instance.currentMainCameraTransform.forward.x,MainCameraManager.instance.currentMainCameraTransform.forward.z);
		// Looking almost straight down or up leaves the forward vector with little horizontal
		// part, so the camera's up vector stands in as the heading.
		if(Mathf.Abs(camForwardVec.x) < 0.1f && Mathf.Abs(camForwardVec.y) < 0.1f){
		  camForwardVec = new Vector2(MainCameraManager.instance.currentMainCameraTransform.up.x,MainCameraManager.instance.currentMainCameraTransform.up.z);
		}
		float rotAngle = MathHelper.angleBetweenPosNeg(camForwardVec,m_trueNorthVec);
		// The angle is added around Z to the rotation saved in Awake, so it is never accumulated
		// from frame to frame.
		m_compassNeedle.rotation = Quaternion.Euler(m_compassNeedleStartRot.eulerAngles + new Vector3(0,0,rotAngle));
	}

	private void onSceneIsInitialized(){
		 m_trueNorthVec = new Vector2(OverviewSceneIndex.instance.m_truenorth.up.x,OverviewSceneIndex.instance.m_truenorth.up.z);
	}

	public void forceUpdate(){
		// Rereads north and repositions the needle right away, without waiting for the next frame.
		onSceneIsInitialized();
		Update();
	}
}
