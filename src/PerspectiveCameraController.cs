/*
 * Moves a free-flying perspective camera from pointer, touch and scroll input. Each Update applies
 * drag, two-finger drag-zoom, orbit, scroll and zoom to a hidden target transform. It then sweeps
 * a sphere from the last accepted position so the target slides along colliders instead of passing
 * through them, and clamps it inside a box built from the scene bounds. LateUpdate eases the real
 * camera towards the target. A rotation pivot ahead of the target follows every pan and clamp, and
 * raycasts find it again when orbiting starts, the view resets, or an orbit move collides.
 */
using UnityEngine;

public class PerspectiveCameraController : MonoBehaviour
{
    /// <summary>
    /// Speeds scale per-frame input deltas. The lerp and slerp speeds are multiplied by
    /// Time.deltaTime in LateUpdate. The camera radius is both the sweep radius and the margin kept
    /// above the floor of the outer bounds.
    /// </summary>
    [SerializeField] private float m_dragSpeed = 1.0f;
    [SerializeField] private float m_rotationSpeed = 0.35f;
    [SerializeField] private float m_zoomSpeed = 200f;
    [SerializeField] private float m_cameraRadius = 0.3f;
    [SerializeField] private float m_lerpSpeed = 12f;
    [SerializeField] private float m_slerpSpeed = 15f;
    /// <summary>
    /// Multiplies the largest half-extent of the scene bounds to give the margin added around them
    /// in initOuterBoundsAndDistFacProperties.
    /// </summary>
    private float m_boundingBoxScaleFactor = 1.75f;

    /// <summary>
    /// Multiplied into the matching speeds once, in Awake, when mobile controls are active. For
    /// example, a drag speed of 1.0 becomes 0.4.
    /// </summary>
    [SerializeField] private float m_dragSpeedMobileModifier = 0.4f;
    [SerializeField] private float m_rotationSpeedMobileModifier = 0.4f;
    [SerializeField] private float m_zoomSpeedMobileModifier = 0.4f;

    /// <summary>
    /// m_distFac scales every move by the free space around the target. m_minDist caps how far
    /// ahead a pivot may be placed. Update recomputes both, but only on frames with input.
    /// </summary>
    private float m_distFac = 1.0f;
    private float m_minDist = 1.0f;
    Camera           m_mainCamera;
    Transform        m_mainCameraTransform;

    /// <summary>
    /// Child object that all input moves. The real camera only follows it, in LateUpdate.
    /// </summary>
    Transform        m_cameraTargetTransform;
    Vector3          m_rotationPivot            = Vector3.zero;

    Vector3          m_onDragZoomStart_CameraPos = Vector3.zero;
    Vector3          m_onDragZoomStart_MousePos  = Vector3.zero;

    float            m_onDragZoomStartZoomVal    = 0.0f;

    Vector3          m_lastInputMousePosition    = Vector3.zero;

    /// <summary>
    /// Last position that passed collision and clamping. Each frame's sweep starts here, and the
    /// target falls back to it when no free position is found.
    /// </summary>
    Vector3          m_prevCameraPositon = Vector3.zero;

    int              m_cameraCollisionRaycastLayers;

    /// <summary>
    /// Lets Awake run the startup setup once, while the scene-initialized event can force a rerun.
    /// </summary>
    bool             m_isInitStartupCameraSetup  = false;
    /// <summary>
    /// True only on frames with an active orbit update. The collision loop reads it to decide
    /// whether the pivot must be found again.
    /// </summary>
    bool             m_isOrbitUpdate = false;

    Bounds           m_outerBounds    = new Bounds();
    /// <summary>
    /// Horizontal plane through the floor of m_outerBounds. Rays test it as a floor even where no
    /// collider exists.
    /// </summary>
    Plane            m_bottomPlane    = new Plane();
    /// <summary>
    /// Yaw accumulated without wrapping, so it can pass 360 or fall below 0. LateUpdate can then
    /// lerp towards it without jumping across the 0/360 seam.
    /// </summary>
    float            m_absoluteYrot = 0f;
    Vector3          m_absoluteRotMainCam;

    /// <summary>
    /// Pointer positions from the previous frame. Drag, orbit and zoom turn them into per-frame
    /// deltas.
    /// </summary>
    private Vector3 m_prevMousePos = Vector3.zero;
    private Vector3 m_prevFinger2Pos = Vector3.zero;
    
    void Awake()
    {
        // Takes the layer mask from AdvancedTools when that component exists. Otherwise it uses
        // every layer except "Ignore Raycast", because the complement clears only that layer's
        // bit.
        var ct = OverviewReferences.refs.UI_OverviewController.GetComponentInChildren<AdvancedTools>();
        if(ct != null) {
            m_cameraCollisionRaycastLayers = ct.layerMask_ignore_advToolsAndIgnoreRaycast_layers;
        }
        else {
            int layer = LayerMask.NameToLayer("Ignore Raycast");
            m_cameraCollisionRaycastLayers = ~(1 << layer);
        }


        if(InputManager.instance.isUsingMobileControls()) {
            m_dragSpeed *= m_dragSpeedMobileModifier;
            m_rotationSpeed *= m_rotationSpeedMobileModifier;
            m_zoomSpeed *= m_zoomSpeedMobileModifier;

        }

        // Order matters here: setupCameraTarget reads the camera transform set by initCamera, and
        // the startup setup moves the target that setupCameraTarget creates.
        initCamera(Camera.main);
        setupCameraTarget();
        initStartupCameraSetup();
    }

    void OnEnable()
    {
        // Re-syncs the target to the camera's current pose, so a camera moved while this component
        // was disabled is picked up rather than snapped back.
        initCamera(Camera.main);
        setupCameraTarget();
        m_rotationPivot = findRotationPivot(m_rotationPivot, m_cameraTargetTransform.position, m_cameraTargetTransform.forward);

        // Handlers stay registered only while enabled; OnDisable removes the same three.
        EventManager.instance.register("OnSceneInitialized",    onSceneIsInitialized);
        EventManager.instance.register("ResetView",             resetView           );
        EventManager.instance.register("moveToDivemodeStartPosition", moveToDivemodeStartPosition);
    }

    void OnDisable()
    {
        EventManager.instance.unregister("OnSceneInitialized",    onSceneIsInitialized);
        EventManager.instance.unregister("ResetView",             resetView           );
        EventManager.instance.unregister("moveToDivemodeStartPosition", moveToDivemodeStartPosition);
    }

    void Start() {
        // Start runs after OnEnable, so on the first enable this fixed point 30 units ahead
        // replaces the pivot found there.
        m_rotationPivot = m_cameraTargetTransform.position + m_cameraTargetTransform.forward * 30f;
    }

    void onSceneIsInitialized() {
        // Forced, so a newly initialized scene rebuilds the bounds even though Awake already ran
        // the setup.
        initStartupCameraSetup(true);

        m_rotationPivot = findRotationPivot(m_rotationPivot, m_cameraTargetTransform.position, m_cameraTargetTransform.forward);
    }

    void resetView() {
        initPerspectiveSettingsAndPosition(OverviewSceneIndex.instance.m_cameraStartTransform);
        m_rotationPivot = findRotationPivot(m_rotationPivot, m_cameraTargetTransform.position, m_cameraTargetTransform.forward);
    }

    void moveToDivemodeStartPosition() {
        var startTransform = OverviewSceneIndex.instance.m_cameraStartTransform;
        // Uses the dive-mode start transform when one is set, otherwise the normal camera start.
        if(OverviewSceneIndex.instance.m_divemodeStartTransform != null) {
            startTransform = OverviewSceneIndex.instance.m_divemodeStartTransform;
        }

        initPerspectiveSettingsAndPosition(startTransform);
        m_rotationPivot = findRotationPivot(m_rotationPivot, m_cameraTargetTransform.position, m_cameraTargetTransform.forward);
    }

    /// <summary>
    /// Bounds extents of (10,5,10) give a margin of 17.5 and a size of (55,34.5,55), which means
    /// half-extents of (27.5,17.25,27.5). The centre moves up by 17.25-5=12.25. The outer box is
    /// thus centred horizontally and rises from the same floor as the scene bounds.
    /// </summary>
    void initOuterBoundsAndDistFacProperties(Bounds bounds)
    {
        var maxExtent           = Mathf.Max(bounds.extents.x, bounds.extents.y, bounds.extents.z);
        var boundsExtent        = maxExtent * m_boundingBoxScaleFactor;
        var outerBoundsExtents  = new Vector3(bounds.extents.x * 2.0f + boundsExtent * 2.0f, bounds.extents.y * 2.0f + boundsExtent * 1.4f, bounds.extents.z * 2.0f + boundsExtent * 2.0f);


        m_outerBounds   = new Bounds(   bounds.center + new Vector3(0.0f, outerBoundsExtents.y * 0.5f - bounds.extents.y, 0.0f),
                                        outerBoundsExtents);
        m_bottomPlane    = new Plane(Vector3.up, m_outerBounds.center - new Vector3(0.0f, m_outerBounds.extents.y, 0.0f));
    }

    /// <summary>
    /// A null target leaves everything unchanged.
    /// </summary>
    void initPerspectiveSettingsAndPosition(Transform target) {
        if(target != null) {
            m_cameraTargetTransform.position = target.position;
            
            Vector3 forward = target.forward;
            // Clamps the vertical part of the forward direction to zero or below, so a start view
            // never looks upward.
            forward.y = Mathf.Min(forward.y, 0.0f);

            m_cameraTargetTransform.rotation = MathHelper.circleEquationYX(forward);
            m_absoluteYrot = m_cameraTargetTransform.rotation.eulerAngles.y;
            // The camera is snapped to the target here, with no easing. m_prevCameraPositon is
            // reset as well, so the next sweep starts at the new pose instead of trying to travel
            // from the old one.
            m_mainCameraTransform.position = m_cameraTargetTransform.position;
            m_mainCameraTransform.rotation = m_cameraTargetTransform.rotation;
            m_absoluteRotMainCam = m_mainCameraTransform.rotation.eulerAngles;


            m_prevCameraPositon = m_cameraTargetTransform.position;
        }
    }

    void initStartupCameraSetup(bool force = false)
    {
        if(force || !m_isInitStartupCameraSetup) {
            initOuterBoundsAndDistFacProperties(OverviewSceneIndex.instance.m_mediumresBounds);
            initPerspectiveSettingsAndPosition(OverviewSceneIndex.instance.m_cameraStartTransform);
            m_isInitStartupCameraSetup = true;
        }
    }

    void initCamera(Camera cam)
    {
        m_mainCamera = cam;
        m_mainCameraTransform = m_mainCamera.transform;
    }

    void setupCameraTarget() {
        // Creates the target only once and parents it to this object. Later calls only re-sync its
        // pose.
        if(m_cameraTargetTransform == null) {
            var cameraTargetGO = new GameObject();
            cameraTargetGO.name = "CameraTarget";
            m_cameraTargetTransform = cameraTargetGO.transform;
            m_cameraTargetTransform.parent = transform;
        }


        m_cameraTargetTransform.position = m_mainCameraTransform.position;
        m_cameraTargetTransform.rotation = m_mainCameraTransform.rotation;
        m_absoluteRotMainCam = m_mainCameraTransform.rotation.eulerAngles;
        m_absoluteYrot = m_cameraTargetTransform.rotation.eulerAngles.y;


        // Resetting the sweep start keeps Update from treating the jump to the camera pose as a
        // move to collide.
        m_prevCameraPositon = m_cameraTargetTransform.position;
    }

    void Update() {

        if( InputManager.instance.isDragStart()         ||
            InputManager.instance.isDragUpdate()        ||
            InputManager.instance.isZoomStart()         ||
            InputManager.instance.isZoomUpdate()        ||
            InputManager.instance.isDragZoomStart()     ||
            InputManager.instance.isDragZoomUpdate()    ||
            InputManager.instance.isOrbitStart()        ||
            InputManager.instance.isOrbitUpdate()       ||
            InputManager.instance.scrollValue > 0.01f   ||
            InputManager.instance.scrollValue < -0.01f)
        {
            // Starts at the largest outer-bounds half-extent. Each of the six axis rays can only
            // shrink it, and later rays search only up to the distance found so far.
            var visibilityRadius = Mathf.Max(m_outerBounds.extents.x, m_outerBounds.extents.y, m_outerBounds.extents.z);
            var rayDirections = new Ray[] {
                new Ray(m_cameraTargetTransform.position, m_cameraTargetTransform.forward),
                new Ray(m_cameraTargetTransform.position, -m_cameraTargetTransform.forward),
                new Ray(m_cameraTargetTransform.position, m_cameraTargetTransform.right),
                new Ray(m_cameraTargetTransform.position, -m_cameraTargetTransform.right),
                new Ray(m_cameraTargetTransform.position, m_cameraTargetTransform.up),
                new Ray(m_cameraTargetTransform.position, -m_cameraTargetTransform.up)
            };

            RaycastHit raycastHit;
            
            foreach(var ray in rayDirections) {
                if(Physics.Raycast(ray, out raycastHit, visibilityRadius, m_cameraCollisionRaycastLayers)) {
                    visibilityRadius = Mathf.Min(visibilityRadius, raycastHit.distance);
                }
                float bottomPlaneDist = visibilityRadius;
                // Plane.Raycast reports a hit only in front of the ray, so only rays that point
                // towards the floor can lower the radius.
                if(m_bottomPlane.Raycast(ray, out bottomPlaneDist)) {
                    visibilityRadius = Mathf.Min(visibilityRadius, bottomPlaneDist);
                }
            }
            // m_minDist keeps the raw distance. m_distFac is 0.015 plus that distance over 300, so
            // 30 free units give 0.115, and moves slow down near geometry.
            m_minDist = visibilityRadius;
            visibilityRadius /= 300f;
            m_distFac =  0.015f + visibilityRadius;
        }
        //Dragging on screen or right button
        if(InputManager.instance.isDragStart()) {
            m_prevMousePos = InputManager.instance.mousePosition;
        }
        if(InputManager.instance.isDragUpdate()) {
            var deltaMouse = InputManager.instance.mousePosition - m_prevMousePos;

            // Pans in the target's right/up plane, against the pointer's direction. The pivot
            // moves by the same amount, so an orbit afterwards still centres in front of the view.
            var moveDir         = (m_cameraTargetTransform.right * deltaMouse.x + m_cameraTargetTransform.up * deltaMouse.y) * -m_dragSpeed * m_distFac;

            m_cameraTargetTransform.position    += moveDir;
            m_rotationPivot                     += moveDir;
            m_prevMousePos = InputManager.instance.mousePosition;
        }

        //dragZoom
        if(InputManager.instance.isDragZoomStart()) {
            m_prevMousePos = InputManager.instance.mousePosition;
            m_prevFinger2Pos = InputManager.instance.finger2Position;
        }

        if(InputManager.instance.isDragZoomUpdate())
        {
            if(InputManager.instance.isUsingMobileControls()) {
                // On mobile, the previous positions are rebuilt from this frame's deltas of
                // touches 0 and 1, not from the values stored last frame.
                m_prevMousePos = InputManager.instance.mousePosition - new Vector3(Input.GetTouch(0).deltaPosition.x, Input.GetTouch(0).deltaPosition.y, 0f);
                m_prevFinger2Pos = InputManager.instance.finger2Position - new Vector3(Input.GetTouch(1).deltaPosition.x, Input.GetTouch(1).deltaPosition.y, 0f);
            }

            // Pan is the average motion of both fingers. Zoom is the change in their separation:
            // spreading from 100 to 120 pixels gives 20, so with a mobile zoom speed of 80 the
            // target moves 20*80*0.005=8 units times m_distFac forward.
            var deltaMouse1 = (InputManager.instance.mousePosition + InputManager.instance.finger2Position - (m_prevMousePos + m_prevFinger2Pos)) * 0.5f;
            var moveDir         = (m_cameraTargetTransform.right * deltaMouse1.x + m_cameraTargetTransform.up * deltaMouse1.y) * -m_dragSpeed * m_distFac;

            var mouseDist = (InputManager.instance.finger2Position - InputManager.instance.mousePosition).magnitude;
            var prevMouseDist = (m_prevFinger2Pos - m_prevMousePos).magnitude;

            var magnDelta = mouseDist - prevMouseDist;


            var zoomDir = m_cameraTargetTransform.forward * magnDelta * m_zoomSpeed * 0.005f * m_distFac;
            m_cameraTargetTransform.position    += moveDir + zoomDir;
            m_rotationPivot                     += moveDir + zoomDir;
            m_prevMousePos      = InputManager.instance.mousePosition;
            m_prevFinger2Pos    = InputManager.instance.finger2Position;
        }



        //orbit
        if(InputManager.instance.isOrbitStart()) {
            m_rotationPivot = findRotationPivot(m_rotationPivot, m_cameraTargetTransform.position, m_cameraTargetTransform.forward);
            m_prevMousePos = InputManager.instance.mousePosition;
        }
        if(InputManager.instance.isOrbitUpdate())
        {
            m_isOrbitUpdate = true;
            if(InputManager.instance.isUsingMobileControls()) {
                m_prevMousePos = InputManager.instance.mousePosition - new Vector3(Input.GetTouch(0).deltaPosition.x, Input.GetTouch(0).deltaPosition.y, 0f);
            }

            var deltaMouse      = InputManager.instance.mousePosition - m_prevMousePos; 

            // Vertical pointer motion becomes pitch (Euler x) and horizontal motion becomes yaw
            // (Euler y).
            var rotY            = -deltaMouse.y * m_rotationSpeed;
            var rotX            = deltaMouse.x * m_rotationSpeed;
            
            var absRot = m_cameraTargetTransform.rotation.eulerAngles;
            // eulerAngles always returns pitch in 0..360. Yaw is replaced by the unwrapped tracker
            // so it keeps accumulating.
            absRot.y = m_absoluteYrot;

            var rot    = new Vector3(rotY, rotX, 0f);

            absRot += rot;
            var from = m_cameraTargetTransform.forward;
            // Keeps pitch between straight up (-90) and straight down (90). Sums below -90 or
            // between 180 and 270 mean the view went past straight up, for example 275 minus 10
            // gives 265, and clamp to -90. Sums from just over 90 up to 180 clamp to 90.
            if(absRot.x < -90f || (absRot.x > 180f && absRot.x < 270f)) {
                absRot.x = -90f;
            }
            else if(absRot.x > 90f && absRot.x <= 180f) {
                absRot.x = 90f;
            }
            m_absoluteYrot = absRot.y;

            m_cameraTargetTransform.rotation    = Quaternion.Euler(absRot);
            // Rotates the position about the pivot by the change in the forward direction, so the
            // camera swings around the pivot as it turns.
            var rotDelta = Quaternion.FromToRotation(from, m_cameraTargetTransform.forward);
            m_cameraTargetTransform.position    = MathHelper.rotatePointAroundPivot(m_cameraTargetTransform.position, m_rotationPivot, rotDelta);
            

            m_prevMousePos = InputManager.instance.mousePosition;
        }
        else {
            m_isOrbitUpdate = false;
        }


        //scroll
        var scrollValue = InputManager.instance.scrollValue; 
        if(scrollValue > 0.01f || scrollValue < -0.01f)
        {
            // Scroll uses a factor of 4, while pointer zoom uses 0.005 per pixel. Both scale with
            // m_distFac.
            var zoomDir         = m_cameraTargetTransform.forward * scrollValue * m_zoomSpeed * 4f * m_distFac;
            m_cameraTargetTransform.position    += zoomDir;
        }


        if(InputManager.instance.isZoomStart()) {
            m_prevMousePos = InputManager.instance.mousePosition;
        }
        if(InputManager.instance.isZoomUpdate())
        {
            var deltaMouse  = InputManager.instance.mousePosition - m_prevMousePos;

            var zoomDir         = m_cameraTargetTransform.forward * deltaMouse.y * m_zoomSpeed * 0.005f * m_distFac;
            m_cameraTargetTransform.position    += zoomDir;
            
            m_prevMousePos = InputManager.instance.mousePosition;   
        }
        
        bool cameraPosValid = false;
        //collision detection and reflection
        bool isCollisionPosition = false;
        // Up to three sweeps, each starting at the accepted position. On a hit, the remaining move
        // is reflected off the surface and averaged with itself, which cancels the part along the
        // normal and leaves a slide along the surface. The next sweep checks that slid position.
        for(int i = 0; i < 3; ++i)
        {
            Vector3  rayDir     = m_cameraTargetTransform.position - m_prevCameraPositon; 
            float    rayLength  = rayDir.magnitude;
            rayDir.Normalize();

            Ray  ray         = new Ray(m_prevCameraPositon, rayDir);
            
            // Only a move too short to have a direction is not swept; a slow one still is.
            if(rayLength < 0.00001f) {
                break;
            }

            // The extra 0.01 lets a target resting right at a surface still register a hit.
            rayLength += 0.01f;
           
            RaycastHit   raycastHit;
            if(Physics.SphereCast(ray, m_cameraRadius, out raycastHit, rayLength, m_cameraCollisionRaycastLayers)) {
                // Backs the entry point 0.01 off the hit along the ray, but never behind the ray
                // start.
                var raycastEntryPosition    = m_prevCameraPositon + rayDir * Mathf.Max(raycastHit.distance - 0.01f, 0f);
                var prevRayDir              = m_cameraTargetTransform.position - raycastEntryPosition;//reflect incoming ray
                var outRayDir               = Vector3.Reflect(prevRayDir, raycastHit.normal);
                var finalRayDir             = (prevRayDir + outRayDir) * 0.5f;
                m_cameraTargetTransform.position    = raycastEntryPosition + finalRayDir;

                isCollisionPosition = true;
            }
            else {
                // After an orbit move was deflected, the old pivot no longer lies ahead of the
                // view, so it is found again.
                if(m_isOrbitUpdate && isCollisionPosition) {
                    //update rotation pivot in case of valid orbit motion detected with no further collision detected after use of reflection
                    m_rotationPivot = findRotationPivot(m_rotationPivot, m_cameraTargetTransform.position, m_cameraTargetTransform.forward);
                }
                cameraPosValid = true;
                break;
            }
        }
        // When all three sweeps hit, or the move was too short to sweep, the target returns to the
        // last accepted position.
        if(!cameraPosValid) {
            m_cameraTargetTransform.position = m_prevCameraPositon;
        }

        //calc new position and also new rotation pivot. The pivot isn't bound to any collision, since it should be a fixed in case of no collision.
        //And is uddated only in case of a collision in the collision detection process.
        var pos = m_cameraTargetTransform.position;
        pos.x = Mathf.Clamp(pos.x, m_outerBounds.min.x, m_outerBounds.max.x);
        //the +m_cameraRadius is not a typo. Keep as is.
        pos.y = Mathf.Clamp(pos.y, m_outerBounds.min.y + m_cameraRadius, m_outerBounds.max.y);
        pos.z = Mathf.Clamp(pos.z, m_outerBounds.min.z, m_outerBounds.max.z);
        var deltaMovement = pos - m_cameraTargetTransform.position;
        m_cameraTargetTransform.position    = pos;
        // Shifts the pivot by however far clamping moved the target, so their offset stays the
        // same.
        m_rotationPivot                    += deltaMovement;//update rotation pivot


        m_prevCameraPositon = m_cameraTargetTransform.position;

    }

    void LateUpdate() {
        // Pitch on both sides is turned into a signed -180..180 angle, so easing from 350 to 10
        // passes through 0 instead of turning 340 degrees the other way.
        var absYRot = m_cameraTargetTransform.rotation.eulerAngles;
        absYRot.y = m_absoluteYrot;
        if(absYRot.x > 180f) {
            absYRot.x -= 360f;
        }
        if(m_absoluteRotMainCam.x > 180f) {
            m_absoluteRotMainCam.x -= 360f;
        }
        // At 60 fps, a speed of 15 closes a quarter of the gap each frame. Lerp clamps t at 1, so
        // a very long frame snaps the camera.
        m_absoluteRotMainCam = Vector3.Lerp(m_absoluteRotMainCam, absYRot, Time.deltaTime * m_slerpSpeed); 
        var rot = Quaternion.Euler(m_absoluteRotMainCam);
        
        m_mainCameraTransform.position = Vector3.Lerp(m_mainCameraTransform.position, m_cameraTargetTransform.position, Time.deltaTime * m_lerpSpeed);
        m_mainCameraTransform.rotation = rot;
    }

    /// <summary>
    /// Tries, in order: a ray straight ahead, the screen ray under the pointer, and the forward ray
    /// tilted down by 0.1 and then 0.25 of the target's up vector. The first hit sets a distance
    /// capped at m_minDist, and the pivot always lies along the original direction at that
    /// distance. A hit at 50 with m_minDist of 12 gives a pivot 12 ahead.
    /// </summary>
    Vector3 findRotationPivot(Vector3 prevRotationPivot, Vector3 origin, Vector3 direction) {

        var wsMouseRay    = new Ray(origin, direction);
        RaycastHit raycastHit;

        if(Physics.Raycast(wsMouseRay, out raycastHit, float.MaxValue, m_cameraCollisionRaycastLayers)) {
            float dist = Mathf.Min(raycastHit.distance, m_minDist);
            return origin + (direction * dist);
        }
        
        var screenMouseRay = m_mainCamera.ScreenPointToRay(InputManager.instance.mousePosition);
        if(Physics.Raycast(screenMouseRay, out raycastHit, float.MaxValue, m_cameraCollisionRaycastLayers)) {
            float dist = Mathf.Min(raycastHit.distance, m_minDist);
            return origin + (direction * dist);
        }
        
        var wsMouseRay2 = new Ray(origin, direction - m_cameraTargetTransform.up * 0.1f);
        if(Physics.Raycast(wsMouseRay2, out raycastHit, float.MaxValue, m_cameraCollisionRaycastLayers)) {
            float dist = Mathf.Min(raycastHit.distance, m_minDist);
             return origin + (direction * dist);
        }
        
        var wsMouseRay25 = new Ray(origin, direction - m_cameraTargetTransform.up * 0.25f);
        if(Physics.Raycast(wsMouseRay25, out raycastHit, float.MaxValue, m_cameraCollisionRaycastLayers)) {
            float dist = Mathf.Min(raycastHit.distance, m_minDist);
             return origin + (direction * dist);
        }


        var floorRay = new Ray(origin, direction);
        float floorDist = float.MaxValue;
        // The floor plane is the last geometric option, for views that hit no collider.
        if(m_bottomPlane.Raycast(floorRay, out floorDist)) {
            
            float dist = Mathf.Min(floorDist, m_minDist);
            
             return origin + (direction * dist);
        }

        // If nothing is hit, the pivot keeps its previous distance but moves onto the new forward
        // line.
        var distBesidesMinDist = (prevRotationPivot - origin).magnitude;
        return origin + (direction * distBesidesMinDist);
    }

    public void OrientToCompassNorth() {
        // North is bearing 0, rotated from the scene's true-north reference.
        OrientToCompassDirection(new GeoUtil.Bearing(0.0));    
    }

    public void OrientToCompassDirection(GeoUtil.Bearing bearing) {
        var lookDir = m_cameraTargetTransform.forward;
        // When the view is nearly vertical, its horizontal heading is unreliable, so the target's
        // up vector gives the heading instead.
        if(Mathf.Abs(lookDir.x) < 0.1f && Mathf.Abs(lookDir.z) < 0.1f) {
            lookDir = m_cameraTargetTransform.up;
        }

        var northDir = Quaternion.AngleAxis((float)bearing.m_bearing, Vector3.up) * OverviewSceneIndex.instance.m_truenorth.up;
        // Vector3.Angle is unsigned, so the sign comes from which side of the target's right
        // vector north lies on.
        var sign    = (Vector3.Dot(northDir, m_cameraTargetTransform.right) >= 0.0F) ? 1.0F : -1.0F;
        var ang = sign * Vector3.Angle(Vector3.ProjectOnPlane(lookDir, Vector3.up), northDir);

        // Rotates about world up around the pivot and adds the same angle to the yaw tracker, so
        // LateUpdate eases the camera to the new heading.
        m_cameraTargetTransform.RotateAround(m_rotationPivot, Vector3.up, ang);
        m_absoluteYrot += ang;
        m_rotationPivot = findRotationPivot(m_rotationPivot, m_cameraTargetTransform.position, m_cameraTargetTransform.forward);
    }   
}
