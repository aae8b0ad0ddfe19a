/*
 * Drives the first-person dive camera by steering a spawned physics body and easing the main
 * perspective camera after it each frame. Update turns mouse or joystick deltas into pitch and
 * yaw, handles speed-mode keys and the back button, then moves and rotates the camera toward that
 * body. FixedUpdate runs in one of two phases that share m_checkForDivemodeColliderCollision. On
 * enable it first pushes the body out of the dive-mode colliders using raycast tests and a
 * searched escape point. Once free, it applies swim forces, a small wave bob and water drag. The
 * speed mode can also be set from outside through the property or the "OnToggleSpeedmode" event.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DivemodeCameraController : MonoBehaviour
{

    /// <summary>
    /// Prefab for the body the camera follows; Awake reads its Rigidbody and SphereCollider, so it
    /// must carry both.
    /// </summary>
    public Transform m_cameraTargetPrefab;

    private Transform m_cameraTarget;
    private Rigidbody m_cameraTargetRigidbody;
    private SphereCollider m_cameraTargetSphereCollider;

    /// <summary>
    /// Pitch in degrees, kept within m_xRotMin..m_xRotMax. m_yRot is a yaw offset added on top of
    /// m_startRotation and is never clamped.
    /// </summary>
    private float m_xRot;
    private float m_yRot;
    [SerializeField]
    private float m_rotationSpeed = 1.2f;
    /// <summary>
    /// Start applies this once on mobile controls, turning 1.2 into 33.6.
    /// </summary>
    private float m_rotationSpeedMobileMultiplier = 28;

    private float m_xRotMin = -90;
    private float m_xRotMax = 90;

    private float m_xRotMinStart = -90;
    private float m_xRotMaxStart = 90;

    /// <summary>
    /// Drag is velocity times this value and is not scaled by mass. With forward force factor 5 and
    /// a mass of 17, speed levels off near 5*17/85 = 1 m/s.
    /// </summary>
    private float m_waterDrag = 85;

    /// <summary>
    /// True while the body is being pushed out of a collider. Speed-mode keys and all swim forces
    /// are ignored until FixedUpdate finds the point free and clears it.
    /// </summary>
    private bool m_checkForDivemodeColliderCollision = true;
    /// <summary>
    /// The escape point is searched once per escape and cached in m_bestPointToGetOutOfCollider.
    /// This flag asks for a new search and is reset when the escape ends or the component is
    /// disabled.
    /// </summary>
    private bool m_findBestPointToGetOutOfCollider = true;
    private Vector3 m_bestPointToGetOutOfCollider = Vector3.zero;
    /// <summary>
    /// Only ever set to true, in OnEnable, so once a matching reef has been entered the slower
    /// speed table stays in use.
    /// </summary>
    private bool m_useSlowerSpeeds;

    /// <summary>
    /// Camera rotation at enable time with its pitch removed, so pitch comes only from m_xRot.
    /// </summary>
    private Quaternion m_startRotation;


    private Speedmode m_currentSpeedmode = Speedmode.SCOOTER_MEDIUM;

    /// <summary>
    /// Order matters: Update clamps an integer index to 0..2 and casts it back, and the event
    /// handler casts its int directly.
    /// </summary>
    public enum Speedmode
    {
        DIVE,
        SCOOTER_MEDIUM,
        SCOOTER_MAX,
    }

    public Speedmode currentSpeedmode { set { m_currentSpeedmode = value; } }



    public float CurrentDiveSpeedInMetersPerSecond
    {
        get
        {
            return m_cameraTargetRigidbody.velocity.magnitude;
        }
    }

    public float CurrentDiveDepthInMeters
    {
        get
        {
            return -m_cameraTargetRigidbody.position.y;   //kind of assuming that the water is at 0
        }
    }

    private void Awake()
    {
        // Spawns the camera body as a child of this object, keeping the prefab's name rather than
        // the "(Clone)" suffix.
        m_cameraTarget = Instantiate(m_cameraTargetPrefab);
        m_cameraTarget.name = m_cameraTargetPrefab.name;
        m_cameraTarget.parent = this.transform;

        m_cameraTargetRigidbody = m_cameraTarget.GetComponent<Rigidbody>();
        m_cameraTargetSphereCollider = m_cameraTarget.GetComponent<SphereCollider>();
    }

    private void OnEnable()
    {
        // Starts the body where the perspective camera currently is, so entering dive mode does
        // not jump the view.
        Transform mainCamTrans = MainCameraManager.instance.mainCameraPerspective.transform;

        m_cameraTarget.position = mainCamTrans.position;
        m_cameraTarget.rotation = mainCamTrans.rotation;

        m_startRotation = mainCamTrans.rotation;

        m_xRot = m_startRotation.eulerAngles.x;
        // eulerAngles gives 0..360, but the clamp needs -90..90, so 350 becomes -10 (looking
        // slightly up).
        if (m_xRot > 180)
        {
            m_xRot -= 360;
        }

        m_yRot = 0;

        // Keeps the start yaw and roll and drops pitch, and m_yRot restarts at 0. Yaw therefore
        // carries over while pitch is held in m_xRot alone.
        Vector3 e = m_startRotation.eulerAngles;
        e.x = 0;
        m_startRotation = Quaternion.Euler(e);

        // Each time dive mode is entered, FixedUpdate first checks whether the start point lies
        // inside a collider before allowing movement.
        m_checkForDivemodeColliderCollision = true;

        if (OverviewSceneIndex.instance.ReefRoot.name.StartsWith("IT_YFT"))   //checking for islas tiber
        {
            m_useSlowerSpeeds = true;
        }

        EventManager.instance.register<int>("OnToggleSpeedmode", onTogglespeedmode);
    }

    private void OnDisable()
    {
        // Stops leftover motion and arms a fresh escape search for the next enable.
        m_cameraTargetRigidbody.velocity = Vector3.zero;

        m_checkForDivemodeColliderCollision = false;
        m_findBestPointToGetOutOfCollider = true;

        EventManager.instance.unregister<int>("OnToggleSpeedmode", onTogglespeedmode);
    }

    private void Start()
    {
        // Start runs once per component, so the mobile multiplier is applied only once even if
        // dive mode is toggled repeatedly.
        if (InputManager.instance.isUsingMobileControls())
        {
            m_rotationSpeed *= m_rotationSpeedMobileMultiplier;
        }
    }

    private void Update()
    {
        //go back to desktop view
        if (InputManager.instance.isBackPressed() && OverviewReferences.refs.overviewTabs.m_menuToggle.isOn == false)
        {
            // Leaves dive mode only when the overview menu is closed, so the back input does not
            // do two things at once.
            OverviewReferences.refs.UI_OverviewController.onToggleDivemode(false);
        }

        //this would cause weird problems on collision and being unable to move
        if (m_checkForDivemodeColliderCollision == false)
        {
            //toggle speed modes
            if (InputManager.instance.onSpeedIncreasePressed || InputManager.instance.onSpeedDecreasePressed)
            {
                // One step per press, e.g. SCOOTER_MAX (2) plus increase gives 3, clamped back to
                // 2. The UI toggle group is then told the new index.
                int nextSpeedIndex = (int)m_currentSpeedmode;
                if (InputManager.instance.onSpeedIncreasePressed)
                {
                    nextSpeedIndex += 1;
                }
                if (InputManager.instance.onSpeedDecreasePressed)
                {
                    nextSpeedIndex -= 1;
                }
                nextSpeedIndex = Mathf.Clamp(nextSpeedIndex, 0, 2);

                m_currentSpeedmode = (Speedmode)nextSpeedIndex;
                OverviewReferences.refs.UI_DivemodeController.updateSpeedmodeToggleGroup(nextSpeedIndex);
            }
        }

        // Mouse or joystick up lowers the pitch value; the clamp stops the view from flipping past
        // straight up or down.
        m_xRot -= InputManager.instance.deltaMouseOrJoystick.y * m_rotationSpeed * Time.deltaTime;
        m_xRot = Mathf.Clamp(m_xRot, m_xRotMin, m_xRotMax);

        m_yRot += InputManager.instance.deltaMouseOrJoystick.x * m_rotationSpeed * Time.deltaTime;

        // Pitch and yaw are added to the stored start angles and rebuilt as Euler angles, which
        // keeps roll unchanged.
        m_cameraTarget.rotation = Quaternion.Euler(m_startRotation.eulerAngles + new Vector3(m_xRot, m_yRot, 0));

        //move camera towards target rig
        MainCameraManager.instance.currentMainCameraTransform.position = Vector3.Lerp(MainCameraManager.instance.currentMainCameraTransform.position, m_cameraTarget.position, Time.deltaTime * 20);
        // Position eases toward the body at rate deltaTime*20, about a third of the gap per frame
        // at 60 fps, while rotation is copied exactly so turning has no lag.
        MainCameraManager.instance.currentMainCameraTransform.rotation = m_cameraTarget.rotation;
    }

    private void FixedUpdate()
    {
        if (m_checkForDivemodeColliderCollision)
        {
            // Tests the collider's world-space centre, not the transform position.
            Vector3 checkPoint = m_cameraTarget.position + m_cameraTargetSphereCollider.center;

            RaycastHit? hit;
            bool isInsideCollider = checkIfPointIsInsideDiveModeCollider(checkPoint, out hit);

            if (isInsideCollider)
            {
                // With no nearest hit, the target falls back to 20 units along -Z. The search then
                // scales that to a first candidate 80 units along -Z.
                Vector3 hitPoint = checkPoint - Vector3.forward * 20;
                if (hit.HasValue)
                {
                    hitPoint = hit.Value.point;
                }

                // Searches only on the first blocked step of an escape and reuses the cached point
                // on later steps.
                if (m_findBestPointToGetOutOfCollider)
                {
                    m_bestPointToGetOutOfCollider = findBestSpotToMoveTowardsTo(checkPoint, hitPoint);
                }
                m_findBestPointToGetOutOfCollider = false;

                Vector3 dirFromCheckPointToBestPoint = m_bestPointToGetOutOfCollider - checkPoint;
                // The first impulse adds 2 m/s toward the escape point. The second removes the
                // velocity the body had at the start of the step, so the body moves at roughly
                // that 2 m/s instead of building up speed.
                m_cameraTargetRigidbody.AddForce(dirFromCheckPointToBestPoint.normalized * m_cameraTargetRigidbody.mass * 2, ForceMode.Impulse);
                m_cameraTargetRigidbody.AddForce(-m_cameraTargetRigidbody.velocity * m_cameraTargetRigidbody.mass, ForceMode.Impulse);
            }
            else
            {
                // Free of colliders: stop the body and hand control to the swim code below within
                // the same step.
                m_cameraTargetRigidbody.velocity = Vector3.zero;
                m_checkForDivemodeColliderCollision = false;
                m_findBestPointToGetOutOfCollider = true;
            }
        }

        if (m_checkForDivemodeColliderCollision == false)
        {
            // Base factors are 1 and are multiplied per speed mode: DIVE keeps 1. SCOOTER_MEDIUM
            // uses 2 on the slower table and 5 otherwise. SCOOTER_MAX uses 5 or 10.
            float forwardSpeed = 1;
            float sideSpeed = 1 * 1f;
            float backwardSpeed = 1 * 1f;

            float waterVerticalMovementFrequency = 0.275f;
            float waterVerticalMovementAmplitude = 0.05f;

            if (m_useSlowerSpeeds)
            {
                if (m_currentSpeedmode == Speedmode.SCOOTER_MEDIUM)
                {
                    backwardSpeed *= 2;
                    forwardSpeed *= 2;
                    sideSpeed *= 2;
                }
                else if (m_currentSpeedmode == Speedmode.SCOOTER_MAX)
                {
                    backwardSpeed *= 5;
                    forwardSpeed *= 5;
                    sideSpeed *= 5;
                }
            }
            else
            {
                if (m_currentSpeedmode == Speedmode.SCOOTER_MEDIUM)
                {
                    backwardSpeed *= 5;
                    forwardSpeed *= 5;
                    sideSpeed *= 5;
                }
                else if (m_currentSpeedmode == Speedmode.SCOOTER_MAX)
                {
                    backwardSpeed *= 10;
                    forwardSpeed *= 10;
                    sideSpeed *= 10;
                }
            }

            Vector3 forceToAdd = Vector3.zero;

            // Keys add full-strength thrust along the camera body's forward and right axes.
            // Opposite keys cancel.
            if (InputManager.instance.onMoveForward)
            {
                forceToAdd += m_cameraTarget.forward * forwardSpeed;
            }
            if (InputManager.instance.onMoveBackward)
            {
                forceToAdd -= m_cameraTarget.forward * backwardSpeed;
            }
            if (InputManager.instance.onMoveLeft)
            {
                forceToAdd -= m_cameraTarget.right * sideSpeed;
            }
            if (InputManager.instance.onMoveRight)
            {
                forceToAdd += m_cameraTarget.right * sideSpeed;
            }
            // Joystick thrust adds to the keys. Negative y is multiplied by backwardSpeed and
            // stays negative, which gives backward thrust.
            if (InputManager.instance.joystickLeft.input.y > 0)
            {
                forceToAdd += m_cameraTarget.forward * InputManager.instance.joystickLeft.input.y * forwardSpeed;
            }
            else if (InputManager.instance.joystickLeft.input.y < 0)
            {
                forceToAdd += m_cameraTarget.forward * InputManager.instance.joystickLeft.input.y * backwardSpeed;
            }
            forceToAdd += m_cameraTarget.right * InputManager.instance.joystickLeft.input.x * sideSpeed;

            //waves
            float y_up_down = Mathf.Sin(Time.realtimeSinceStartup * waterVerticalMovementFrequency) * waterVerticalMovementAmplitude * (1 / (1 + m_cameraTargetRigidbody.velocity.magnitude));
            // The bob is at most 0.05 at rest and weakens with speed, e.g. at 1 m/s it is scaled
            // by 1/(1+1) to 0.025.
            Vector3 waterForce = Vector3.up * y_up_down;

            forceToAdd += waterForce;

            // Multiplying by mass makes the factors act as accelerations, so the speed table does
            // not depend on the prefab's mass.
            m_cameraTargetRigidbody.AddForce(forceToAdd * m_cameraTargetRigidbody.mass);

            //drag
            m_cameraTargetRigidbody.AddForce(-m_cameraTargetRigidbody.velocity * m_waterDrag);
        }
    }

    private void onTogglespeedmode(int speedmode)
    {
        // The event value is cast straight to the enum, following the DIVE=0, SCOOTER_MEDIUM=1,
        // SCOOTER_MAX=2 order.
        m_currentSpeedmode = (Speedmode)speedmode;
    }

    /// <summary>
    /// Casts a ray along +Z and takes the nearest hit on a registered dive-mode collider. It
    /// returns true when no such collider lies ahead, or when a ray cast back from that hit toward
    /// the point meets a registered collider. _hit receives the nearest hit or null.
    /// </summary>
    private bool checkIfPointIsInsideDiveModeCollider(Vector3 point, out RaycastHit? _hit)
    {
        RaycastHit? nearestHit = null;

        bool result = false;

        // Hits on colliders not in the registered list are ignored below.
        RaycastHit[] allHits = Physics.RaycastAll(point, Vector3.forward);

        float nearestDistance = float.MaxValue;
        bool oneValidHit = false;
        for (int i = 0; i < allHits.Length; i++)
        {
            RaycastHit hit = allHits[i];

            if (OverviewSceneIndex.instance.m_divemodeAdditionalCollidersColliders.Contains(hit.collider))
            {
                // This length equals the hit distance along the ray, so the loop keeps the closest
                // registered hit.
                Vector3 camToHit = point - hit.point;

                if (camToHit.magnitude < nearestDistance)
                {
                    nearestDistance = camToHit.magnitude;
                    nearestHit = hit;
                    oneValidHit = true;
                }
            }
        }

        if (oneValidHit)
        {
            //check if inside or outside of nearest boundary
            result = false;
            // The reverse ray covers the same span back to the start point, because the distance
            // stored on the hit was measured from the point.
            allHits = Physics.RaycastAll(nearestHit.Value.point, -Vector3.forward, nearestHit.Value.distance);
            for (int i = 0; i < allHits.Length; i++)
            {
                RaycastHit hit = allHits[i];
                if (OverviewSceneIndex.instance.m_divemodeAdditionalCollidersColliders.Contains(hit.collider))
                {
                    result = true;
                    break;
                }
            }
        }
        else
        {
            // No registered collider ahead counts as blocked, so isNewPointValid rejects such
            // points.
            result = true;
        }

        _hit = nearestHit;

        return result;
    }

    /// <summary>
    /// Tries candidates in three stages and returns the first that isNewPointValid accepts. The
    /// stages are nine fixed offsets, then random offsets in growing XZ squares, then the centre of
    /// the nearest registered collider whose bounds contain the position.
    /// </summary>
    private Vector3 findBestSpotToMoveTowardsTo(Vector3 currPos, Vector3 nearestHitPoint)  //look for spots where we are not hitting anything and are inside a waypoint
    {
        WaterLook waterLook = GameObject.FindObjectOfType<WaterLook>();

        // The first candidate goes four times as far as the hit, passing well beyond it. For a hit
        // 5 units ahead, forwardPos lies 20 units away.
        Vector3 camToHit = (nearestHitPoint - currPos) * 4;

        Vector3 forwardPos = currPos + camToHit;
        Vector3 rightPos = currPos + Vector3.right * 10;
        Vector3 leftPos = currPos - Vector3.right * 10;
        Vector3 upPos = currPos + Vector3.forward * 10;
        Vector3 downPos = currPos - Vector3.forward * 10;

        // The "up" and "down" candidates are ±Z offsets, so all nine candidates keep the current
        // height.
        Vector3 rightUp = currPos + (Vector3.forward + Vector3.right).normalized * 10;
        Vector3 leftUp = currPos + (Vector3.forward - Vector3.right).normalized * 10;
        Vector3 rightDown = currPos - (Vector3.forward + Vector3.right).normalized * 10;
        Vector3 leftDown = currPos - (Vector3.forward - Vector3.right).normalized * 10;

        List<Vector3> pointsToCheck = new List<Vector3>();
        pointsToCheck.Add(forwardPos);
        pointsToCheck.Add(rightPos);
        pointsToCheck.Add(leftPos);
        pointsToCheck.Add(upPos);
        pointsToCheck.Add(downPos);
        pointsToCheck.Add(rightUp);
        pointsToCheck.Add(leftUp);
        pointsToCheck.Add(rightDown);
        pointsToCheck.Add(leftDown);
        for (int i = 0; i < pointsToCheck.Count; i++)
        {
            var candidate = pointsToCheck[i];
            if (isNewPointValid(candidate, waterLook))
            {
                Debug.Log("using simple pos: " + candidate);
                return candidate;
            }
        }


        //more advanced search
        float baseSideLength = camToHit.magnitude / 8;
        // For example, a 20-unit camToHit gives 2.5, which the clamp raises to 3.5.
        baseSideLength = Mathf.Clamp(baseSideLength, 3.5f, 5);

        // Re-seeding UnityEngine.Random with a fixed value makes every call try the same offsets
        // in the same order.
        Random.InitState(0);

        float currSideLength = baseSideLength;

        bool adding = true;
        // Ten rings of ten samples each, using square XZ offsets of ±currSideLength/2. With base
        // 3.5 the sides run 3.5, 7 and so on up to 35. With base 5 they reach 45, then turn back
        // to 40 once past 40.
        for (int a = 0; a < 10; a++)
        {
            for (int b = 0; b < 10; b++)
            {
                Vector3 offset = new Vector3((Random.value - 0.5f), 0, (Random.value - 0.5f)) * currSideLength;
                Vector3 newPoint = currPos + offset;
                if (isNewPointValid(newPoint, waterLook))
                {
                    Debug.Log("using adv. pos: " + newPoint + " " + currSideLength);
                    return newPoint;
                }
            }

            if (currSideLength > 40)
            {
                adding = false;
            }
            else if (currSideLength < 0)
            {
                adding = true;
            }

            if (adding)
            {
                currSideLength += baseSideLength;
            }
            else
            {
                currSideLength -= baseSideLength;
            }
        }


        //just find closest waypoint
        float closestDist = float.MaxValue;
        Vector3 closest = Vector3.zero;
        // Falls back to Vector3.zero if no registered collider's bounds contain the position.
        for (int i = 0; i < OverviewSceneIndex.instance.m_divemodeAdditionalCollidersColliders.Count; i++)
        {
            Collider col = OverviewSceneIndex.instance.m_divemodeAdditionalCollidersColliders[i];

            if (col.bounds.Contains(currPos))
            {
                Vector3 dirToBounds = col.bounds.center - currPos;
                float magToBounds = dirToBounds.magnitude;

                if (magToBounds < closestDist)
                {
                    closest = col.bounds.center;
                    closestDist = magToBounds;
                }
            }
        }

        Debug.Log("using backup pos: " + closest);

        return closest;
    }

    /// <summary>
    /// A point is usable only if it is inside the water trigger and the raycast test reports it as
    /// unblocked.
    /// </summary>
    private bool isNewPointValid(Vector3 point, WaterLook waterLook)  //not hitting anything  AND  being inside a valid collider
    {
        bool result = true;

        if (waterLook.isPointInsideWaterTrigger(point) == false)
        {
            return false;
        }

        RaycastHit? hit;
        if (checkIfPointIsInsideDiveModeCollider(point, out hit))
        {
            return false;
        }

        return result;
    }
}
