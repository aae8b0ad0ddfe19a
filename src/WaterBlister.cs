using UnityEngine;

/// <summary>
/// Water blister feature changes the particle emission rates based on camera movement
/// </summary>
public class WaterBlister : MonoBehaviour
{
    private GameObject m_blisterLeftToRightGO;
    private GameObject m_blisterRightToLeftGO;
    private GameObject m_blisterFrontToBackGO;
    private GameObject m_blisterBackToFrontGO;
    private GameObject m_blisterUpToDownGO;
    private GameObject m_blisterDownToUpGO;

    private ParticleSystem.EmissionModule m_blisterLeftToRightEmissionModule;
    private ParticleSystem.EmissionModule m_blisterRightToLeftEmissionModule;
    private ParticleSystem.EmissionModule m_blisterFrontToBackEmissionModule;
    private ParticleSystem.EmissionModule m_blisterBackToFrontEmissionModule;
    private ParticleSystem.EmissionModule m_blisterUpToDownEmissionModule;
    private ParticleSystem.EmissionModule m_blisterDownToUpEmissionModule;


    //last registered camera position
    Vector3 m_lastCameraPos;

    /// <summary>
    /// All six children must exist under these exact names, or Find returns null and .gameObject
    /// throws.
    /// </summary>
    void Awake()
    {
        //load particle system game object
        this.m_blisterLeftToRightGO = transform.Find("WaterBlister_LeftToRight").gameObject;

        //load particle system
        var leftToRightParticleSystem = this
            .m_blisterLeftToRightGO.GetComponent<ParticleSystem>();

        //load emission module
        this.m_blisterLeftToRightEmissionModule = leftToRightParticleSystem.emission;

        //--------------------------------------------------
        //load particle system game object
        this.m_blisterRightToLeftGO = transform.Find("WaterBlister_RightToLeft").gameObject;
        
        //load particle system
        var rightToLeftParticleSystem = this
            .m_blisterRightToLeftGO.GetComponent<ParticleSystem>();

        //load emission module
        this.m_blisterRightToLeftEmissionModule = rightToLeftParticleSystem.emission;

        //--------------------------------------------------
        //load particle system game object
        this.m_blisterFrontToBackGO = transform.Find("WaterBlister_FrontToBack").gameObject;
        
        //load particle system
        var frontToBackParticleSystem = this
            .m_blisterFrontToBackGO.GetComponent<ParticleSystem>();

        //load emission module
        this.m_blisterFrontToBackEmissionModule = frontToBackParticleSystem.emission;

        //--------------------------------------------------
        //load particle system game object
        this.m_blisterBackToFrontGO = transform.Find("WaterBlister_BackToFront").gameObject;
        
        //load particle system
        var backToFrontParticleSystem = this
            .m_blisterBackToFrontGO.GetComponent<ParticleSystem>();

        //load emission module
        this.m_blisterBackToFrontEmissionModule = backToFrontParticleSystem.emission;

        //--------------------------------------------------
        //load particle system game object
        this.m_blisterUpToDownGO = transform.Find("WaterBlister_UpToDown").gameObject;

        //load particle system
        var upToDownParticleSystem = this
            .m_blisterUpToDownGO.GetComponent<ParticleSystem>();

        //load emission module
        this.m_blisterUpToDownEmissionModule = upToDownParticleSystem.emission;
        
        //--------------------------------------------------
        //load particle system game object
        this.m_blisterDownToUpGO = transform.Find("WaterBlister_DownToUp").gameObject;
        
        //load particle system
        var downToUpParticleSystem = this
            .m_blisterDownToUpGO.GetComponent<ParticleSystem>();

        //load emission module
        this.m_blisterDownToUpEmissionModule = downToUpParticleSystem.emission;

        
    }

    void OnEnable()
    {
        this.m_blisterLeftToRightGO.SetActive(true);
        this.m_blisterRightToLeftGO.SetActive(true);
        this.m_blisterFrontToBackGO.SetActive(true);
        this.m_blisterBackToFrontGO.SetActive(true);
        this.m_blisterUpToDownGO.SetActive(true);
        this.m_blisterDownToUpGO.SetActive(true);

        // Each rate is reset to 1 so that every direction starts from the idle baseline.
        this.m_blisterLeftToRightEmissionModule.rate = new ParticleSystem.MinMaxCurve(1f);
        this.m_blisterRightToLeftEmissionModule.rate = new ParticleSystem.MinMaxCurve(1f);
        this.m_blisterFrontToBackEmissionModule.rate = new ParticleSystem.MinMaxCurve(1f);
        this.m_blisterBackToFrontEmissionModule.rate = new ParticleSystem.MinMaxCurve(1f);
        this.m_blisterUpToDownEmissionModule.rate = new ParticleSystem.MinMaxCurve(1f);
        this.m_blisterDownToUpEmissionModule.rate = new ParticleSystem.MinMaxCurve(1f);

        // The camera may have moved while this was off, so motion is measured from here.
        if (MainCameraManager.instance != null && MainCameraManager.instance.currentMainCameraTransform != null)
            this.m_lastCameraPos = MainCameraManager.instance.currentMainCameraTransform.position;
    }

    void OnDisable()
    {
        // Disabling the children stops all six emitters while this component is off.
        this.m_blisterLeftToRightGO.SetActive(false);
        this.m_blisterRightToLeftGO.SetActive(false);
        this.m_blisterFrontToBackGO.SetActive(false);
        this.m_blisterBackToFrontGO.SetActive(false);
        this.m_blisterUpToDownGO.SetActive(false);
        this.m_blisterDownToUpGO.SetActive(false);
    }

    // Use this for initialization
    void Start()
    {
        //register last registered camera position
        this.m_lastCameraPos = MainCameraManager.instance.currentMainCameraTransform.position;
    }

    // Update is called once per frame
    void Update()
    {
        var cameraPos = MainCameraManager.instance.currentMainCameraTransform.position;
        var cameraRight = MainCameraManager.instance.currentMainCameraTransform.right;
        var cameraForward = MainCameraManager.instance.currentMainCameraTransform.forward;
        var cameraUp = MainCameraManager.instance.currentMainCameraTransform.up;

        // Vector3.Project + comparison against the axis to recover the direction sign, the magnitude alone is always positive
        // How fast and in which direction is the camera moving?
        // go to the left
        var moveVector = cameraPos - this.m_lastCameraPos;
        // The camera move since the last frame is split along its local right, forward and up
        // axes.
        var moveVecProjAxisRight = Vector3.Project(moveVector, cameraRight);
        var leftMultiplier = -moveVecProjAxisRight.magnitude;
        // The adding/subtracting test recovers the sign of the projection. If it lies along +axis,
        // adding the axis gives the longer vector. Note that the right axis starts negative and
        // forward/up start positive.
        if ((moveVecProjAxisRight + cameraRight).magnitude < (moveVecProjAxisRight - cameraRight).magnitude)
        {
            // go to the right
            leftMultiplier = moveVecProjAxisRight.magnitude;
        }

        // A 0.02 unit step along an axis gives 100 * 0.02 = 2, so the rate becomes 3 on one side
        // and -1 on the opposite side.
        var absLeft = 100f * leftMultiplier;

        var moveVecProjAxisForward = Vector3.Project(moveVector, cameraForward);
        var frontMultiplier = moveVecProjAxisForward.magnitude;
        if ((moveVecProjAxisForward + cameraForward).magnitude < (moveVecProjAxisForward - cameraForward).magnitude)
        {
            // go to front
            frontMultiplier = -moveVecProjAxisForward.magnitude;
        }

        var absFront = 100f * frontMultiplier;

        var moveVecProjAxisUp = Vector3.Project(moveVector, cameraUp);
        var upMultiplier = moveVecProjAxisUp.magnitude;
        if ((moveVecProjAxisUp + cameraUp).magnitude < (moveVecProjAxisUp - cameraUp).magnitude)
        {
            //go down
            upMultiplier = -moveVecProjAxisUp.magnitude;
        }

        var absUp = 100f * upMultiplier;

        //approach for using the translation pos and setting particle system emiting rate for each veriation
        this.m_blisterLeftToRightEmissionModule.rateOverTime = new ParticleSystem.MinMaxCurve(absLeft + 1f);
        // Opposite emitters get mirrored rates around the baseline of 1. Motion raises one side
        // and lowers the other.
        this.m_blisterRightToLeftEmissionModule.rateOverTime = new ParticleSystem.MinMaxCurve(-absLeft + 1f);
        this.m_blisterFrontToBackEmissionModule.rateOverTime = new ParticleSystem.MinMaxCurve(absFront + 1f);
        this.m_blisterBackToFrontEmissionModule.rateOverTime = new ParticleSystem.MinMaxCurve(-absFront + 1f);
        this.m_blisterUpToDownEmissionModule.rateOverTime = new ParticleSystem.MinMaxCurve(absUp + 1f);
        this.m_blisterDownToUpEmissionModule.rateOverTime = new ParticleSystem.MinMaxCurve(-absUp + 1f);

        // The comparison base is updated every frame, so the rates react to per-frame
        // displacement, not speed per second.
        this.m_lastCameraPos = cameraPos;
    }
}
