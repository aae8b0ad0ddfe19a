using UnityEngine;
/// <summary>
/// Updates the worldcanvas camera to main camera on camera switch
/// </summary>
public class WorldCanvas : MonoBehaviour
{

    Canvas m_canvas;

    void Awake()
    {
        m_canvas = GetComponent<Canvas>();
    }

    void OnEnable()
    {
        EventManager.instance.register<Camera>("OnMainCameraChanged", onMainCameraChanged);
    }

    void OnDisable()
    {
        EventManager.instance.unregister<Camera>("OnMainCameraChanged", onMainCameraChanged);
    }

    void onMainCameraChanged(Camera newCam)
    {
        // World-space canvases need their event/render camera kept in step with the active main
        // camera. Without this, labels follow a stale camera.
        m_canvas.worldCamera = newCam;
    }

    void Start()
    {

    }
}
