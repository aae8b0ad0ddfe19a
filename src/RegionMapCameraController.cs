/*
 * Pans an orthographic map camera in X and Y in one of three exclusive modes: following the list
 * controller's current target reef, following a pointer drag, or gliding after a swipe. Pointer
 * down starts drag mode. Pointer up chooses a tap, a swipe or a return to follow mode from the
 * distance dragged. Every camera target is clamped so the view stays inside the map's world
 * corners, and during drags and swipes the nearest reef is passed to the list controller. All
 * flags start false, so Update does nothing until the app has initialized.
 */
using UnityEngine;

public class RegionMapCameraController : MonoBehaviour
{
    private float m_lerpSpeed  = 3f;
    private Transform m_transform;

    /// <summary>
    /// The limits start inverted, so the first corner read in Awake sets both ends of each range.
    /// </summary>
    private float m_minX = float.MaxValue;
    private float m_maxX = float.MinValue;
    private float m_minY = float.MaxValue;
    private float m_maxY = float.MinValue;

    private UI_ReeflistController m_uiReeflistController;

    private bool m_updateCamera = false;
    private bool m_updateCameraByDrag = false;
    private bool m_updateCameraBySwipe = false;

    private Camera m_camera;

    private Vector3 m_pointerDownMousePos = Vector3.zero;
    private Vector3 m_pointerDownCameraPos = Vector3.zero;
    private Vector3 m_last_WorldSpace_MousePos = Vector3.zero;
    private Vector3 m_swipePos = Vector3.zero;
    private Vector3 m_finalSwipeElemPos = Vector3.zero;
    
    /// <summary>
    /// World-space distance the pointer has travelled since pointer down. Pointer up compares it
    /// with 5 to tell a tap from a drag, then resets it.
    /// </summary>
    private float m_dragMovement = 0f;

    private const int m_lastPointerPositions_count = 10;
    /// <summary>
    /// History of the last 10 world-space pointer positions during a drag, newest at the end.
    /// Pointer down fills it with zeros, which count as empty.
    /// </summary>
    private Vector3[] m_lasterPointerPositions = new Vector3[m_lastPointerPositions_count];

    public bool updateCameraByDrag { get { return m_updateCameraByDrag; } }
    
    void Awake()
    {
        m_transform = transform;
        m_camera = GetComponent<Camera>();
        m_uiReeflistController = RegionMapReferences.instance.refs.UI_reeflistController;

        var worldCorners = new Vector3[4];
        RegionMapReferences.instance.refs.mapScale.GetWorldCorners(worldCorners);
        foreach(var wc in worldCorners) {
            m_minX = Mathf.Min(wc.x, m_minX);
            m_maxX = Mathf.Max(wc.x, m_maxX);
            m_minY = Mathf.Min(wc.y, m_minY);
            m_maxY = Mathf.Max(wc.y, m_maxY);
        }
    }

    void OnEnable() {
        EventManager.instance.register("OnAppInitialized", onAppInitialized);
        // Runs the handler right away when initialization has already happened, so a later enable
        // still enters follow mode.
        if(AppInitializer.instance.IsInitialized) {
            onAppInitialized();
        }
    }

    // Start is called before the first frame update
    void Start()
    {   
    }

    // Update is called once per frame
    void Update()
    {   
        if(m_updateCamera) {
            var targetElem = m_uiReeflistController.currentTargetReef;
            if(targetElem == null) {
                // Follow mode holds the camera still while no reef is targeted.
                return;
            }

            var targetReeftransform = targetElem.reefMarker.thisTransform;
            var targetWsPos = new Vector3(targetReeftransform.position.x, targetReeftransform.position.y, m_transform.position.z);

            var cameraWorldCoordHeight  = m_camera.orthographicSize;
            // The half-height is the orthographic size and the half-width is that times the aspect
            // ratio. The float product is formed first, so no integer division happens. A size of
            // 100 at 1920x1080 gives a half-width of about 177.8, and the camera centre is kept at
            // least that far inside each side.
            var cameraWorldCoordWidth   = cameraWorldCoordHeight * Screen.width  / Screen.height; 
            targetWsPos.x = Mathf.Clamp(targetWsPos.x, m_minX + cameraWorldCoordWidth, m_maxX - cameraWorldCoordWidth);
            targetWsPos.y = Mathf.Clamp(targetWsPos.y, m_minY + cameraWorldCoordHeight, m_maxY - cameraWorldCoordHeight);

            m_transform.position = Vector3.Lerp(m_transform.position, targetWsPos, Time.deltaTime * m_lerpSpeed);
        }
        else if(m_updateCameraByDrag) {

            var mousePointerDownWsPos = m_camera.ScreenToWorldPoint(m_pointerDownMousePos);
            var mousePosWs = m_camera.ScreenToWorldPoint(Input.mousePosition);
            var deltaMouseMovement = mousePosWs - mousePointerDownWsPos;
            
            // The camera moves against the pointer's world-space motion since pointer down, so the
            // map point under the pointer follows it. Easing here runs five times faster than in
            // follow mode.
            var targetCamPos = m_pointerDownCameraPos + new Vector3(-deltaMouseMovement.x, -deltaMouseMovement.y, 0f);

            var cameraWorldCoordHeight  = m_camera.orthographicSize;
            var cameraWorldCoordWidth   = cameraWorldCoordHeight * Screen.width  / Screen.height; 
            targetCamPos.x = Mathf.Clamp(targetCamPos.x, m_minX + cameraWorldCoordWidth, m_maxX - cameraWorldCoordWidth);
            targetCamPos.y = Mathf.Clamp(targetCamPos.y, m_minY + cameraWorldCoordHeight, m_maxY - cameraWorldCoordHeight);

            m_transform.position = Vector3.Lerp(m_transform.position, targetCamPos, Time.deltaTime * m_lerpSpeed * 5f);
            
            // Shifts the history one slot towards index 0, dropping the oldest entry.
            for(int i = 0; i < m_lastPointerPositions_count - 1; ++i) {
                m_lasterPointerPositions[i] = m_lasterPointerPositions[i + 1];
            }
            m_lasterPointerPositions[m_lastPointerPositions_count - 1] = mousePosWs;
        }
        else if(m_updateCameraBySwipe) {


            // An intermediate point eases towards the final position, and the camera eases towards
            // that point at twice the rate, which gives a softer start. The swipe ends once the
            // point is within 1 unit of the final position.
            m_swipePos = Vector3.Lerp(m_swipePos, m_finalSwipeElemPos, Time.deltaTime * m_lerpSpeed);

            m_transform.position = Vector3.Lerp(m_transform.position, m_swipePos, Time.deltaTime * m_lerpSpeed * 2f);

            if((m_finalSwipeElemPos - m_swipePos).magnitude < 1.0f) {
                stopSwipe();
            }
            else {
                updateCurrReeflistElement(m_transform.position);
            }
        }
    }


    public void stopSwipe() {
        // Back to follow mode. The reef nearest the swipe point becomes the target.
        m_updateCamera = true;
        m_updateCameraByDrag = false;
        m_updateCameraBySwipe = false;
        updateCurrReeflistElement(m_swipePos);
    }

    void onAppInitialized() { 
        m_updateCamera = true;
        m_updateCameraByDrag = false;
        m_updateCameraBySwipe = false;
        // Unregisters after the first call, so the switch to follow mode happens once per enable.
        EventManager.instance.unregister("OnAppInitialized", onAppInitialized);
    }


    void updateCurrReeflistElement(Vector3 pos) {
        var closestReefElem = m_uiReeflistController.getClosestReefElement(pos);
        // Scrolls the list only when the nearest reef differs from the current target.
        if(closestReefElem != null && closestReefElem != m_uiReeflistController.currentTargetReef) {
            m_uiReeflistController.scrollTowardsTarget(closestReefElem);
        }
    }
    public void onRegionMapPointerDown() {
        m_pointerDownMousePos = Input.mousePosition;
        m_last_WorldSpace_MousePos = m_camera.ScreenToWorldPoint(Input.mousePosition);
        m_pointerDownCameraPos = m_transform.position; 

        // Clears the history so entries from an earlier drag cannot affect this one's swipe speed.
        for(int i = 0; i < m_lastPointerPositions_count; ++i) {
            m_lasterPointerPositions[i] = Vector3.zero;
        }


        m_updateCamera = false;
        m_updateCameraByDrag = true;
        m_updateCameraBySwipe = false;
    }

    public void onRegionMapDrag() {
        updateCurrReeflistElement(m_transform.position);

        var wsMousePos = m_camera.ScreenToWorldPoint(Input.mousePosition);
        var deltaMovement = wsMousePos - m_last_WorldSpace_MousePos;
        // Sums the length of each step rather than the straight distance, so back-and-forth motion
        // still counts as a drag.
        m_dragMovement += deltaMovement.magnitude;
        m_last_WorldSpace_MousePos = wsMousePos;
    }

    public void onRegionMapPointerUp() {
        // Under 5 world units counts as a tap. The nearest reef becomes the target only when it
        // lies within 50 units of the tapped point in X and Y.
        if(m_dragMovement < 5.0f) {
            var mouseWsPos = m_camera.ScreenToWorldPoint(Input.mousePosition);
            mouseWsPos = new Vector3(mouseWsPos.x, mouseWsPos.y, 0f);
            var closestReefElem = m_uiReeflistController.getClosestReefElement(mouseWsPos);
            if(closestReefElem == null) {
                m_updateCamera = true;
                m_updateCameraByDrag = false;
                m_updateCameraBySwipe = false;
                return;
            }


            var closestReefTransform = closestReefElem.reefMarker.thisTransform;
            var closestElemToCheck = new Vector3(closestReefTransform.position.x, closestReefTransform.position.y, 0f);
            if((mouseWsPos - closestElemToCheck).magnitude < 50f && closestReefElem != m_uiReeflistController.currentTargetReef) {
                m_uiReeflistController.scrollTowardsTarget(closestReefElem);
            }
            m_updateCamera = true;
            m_updateCameraByDrag = false;
            m_updateCameraBySwipe = false;
        }
        else {
            var currMouseWsPos = m_camera.ScreenToWorldPoint(Input.mousePosition);

            var prevMouseWsPos = currMouseWsPos;
            // Takes the oldest filled entry in the history as the swipe start. Entries with both x
            // and y within 0.1 of zero count as empty.
            for(int i = 0; i < m_lastPointerPositions_count; ++i) {
                if(Mathf.Abs(m_lasterPointerPositions[i].x) > 0.1f || Mathf.Abs(m_lasterPointerPositions[i].y) > 0.1f) {
                    prevMouseWsPos = m_lasterPointerPositions[i];
                    break;
                }
            }
            var mouseWSDeltaMovement = currMouseWsPos - prevMouseWsPos;

            // A flick over 10 units starts a swipe, aimed at twice the flick distance against its
            // direction. A 40-unit flick to the right aims 80 units left, then snaps to the
            // nearest reef. Without a reef, it doubles the offset from the camera.
            if(mouseWSDeltaMovement.magnitude > 10f) {
              
                m_swipePos = m_transform.position - new Vector3(mouseWSDeltaMovement.x, mouseWSDeltaMovement.y, 0f) * 2f;


                var cameraWorldCoordHeight  = m_camera.orthographicSize;
                var cameraWorldCoordWidth   = cameraWorldCoordHeight * Screen.width  / Screen.height; 
                m_swipePos.x = Mathf.Clamp(m_swipePos.x, m_minX + cameraWorldCoordWidth, m_maxX - cameraWorldCoordWidth);
                m_swipePos.y = Mathf.Clamp(m_swipePos.y, m_minY + cameraWorldCoordHeight, m_maxY - cameraWorldCoordHeight);
                
                var closestReefElem = m_uiReeflistController.getClosestReefElement(m_swipePos);
                if(closestReefElem == null) {
                    m_finalSwipeElemPos = m_swipePos + (m_swipePos - m_transform.position) * 1f;

                }
                else {
                    m_finalSwipeElemPos = new Vector3(closestReefElem.reefMarker.thisTransform.position.x, closestReefElem.reefMarker.thisTransform.position.y, m_swipePos.z);
                }

                //clamp after snapping up to 100%
                m_finalSwipeElemPos.x    = Mathf.Clamp(m_finalSwipeElemPos.x, m_minX + cameraWorldCoordWidth, m_maxX - cameraWorldCoordWidth);
                m_finalSwipeElemPos.y    = Mathf.Clamp(m_finalSwipeElemPos.y, m_minY + cameraWorldCoordHeight, m_maxY - cameraWorldCoordHeight);


                m_updateCamera = false;
                m_updateCameraByDrag = false;
                m_updateCameraBySwipe = true;
            }
            else {
                m_updateCamera = true;
                m_updateCameraByDrag = false;
                m_updateCameraBySwipe = false;
            }
        }

        m_dragMovement = 0f;
    }
}
