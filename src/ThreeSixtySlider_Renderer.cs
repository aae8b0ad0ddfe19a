/*
 * Builds a camera fly-through from waypoints recorded at runtime, steps through it frame by frame
 * and can save each step as a PNG. Waypoint poses become Catmull-Rom samples, which are keyed into
 * a legacy clip named "test" on this object's Animation. The clip is held at speed zero so
 * playAndCapture can set its time by hand, and a coroutine then copies this object's pose onto the
 * main camera and captures. m_waitToFinishScreenshot gates Update so only one step is in flight at
 * a time. initPlayOrCapture must run before the mode becomes PLAY or CAPTURE, since it builds the
 * clip and resets the counter.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
public class ThreeSixtySlider_Renderer : MonoBehaviour
{
    /// <summary>
    /// OFF stops stepping; PLAY steps through the clip with a short pause per step; CAPTURE also
    /// writes a screenshot per step.
    /// </summary>
    private enum Render_Mode
    {
        OFF = 0,
        PLAY = 1,
        CAPTURE = 2,
    }

    private class AnimationPoint
    {
        public Vector3 position;
        public Quaternion rotation;

        public AnimationPoint(Vector3 pos, Quaternion rot)
        {
            this.position = pos;
            this.rotation = rot;
        }
    }

    [SerializeField]
    private Transform m_cameraPosTarget;
    [SerializeField]
    private Transform m_cameraLookTarget;
    [SerializeField]
    private bool m_isTurntable = false;

    /// <summary>
    /// Waypoints recorded with KeypadPlus, whose GameObjects are created here and destroyed by
    /// KeypadMinus. In turntable mode the list is padded while the spline is built and must be
    /// restored to its real entries afterwards.
    /// </summary>
    private List<Transform> m_animationPoints = new List<Transform>();
    /// <summary>
    /// Passed unchanged to the spline builder for both the position and rotation samples.
    /// </summary>
    [SerializeField]
    private float m_tangentFactor = 1f;

    private Render_Mode m_renderMode = Render_Mode.OFF;

    ScreenshotHelper m_screenshotHelper;
    [SerializeField]
    private int m_width = 800;
    [SerializeField]
    private int m_height  = 600;
    /// <summary>
    /// Index of the next step; it is incremented right after a step is issued.
    /// </summary>
    private int m_currentImageCount = 0;
    /// <summary>
    /// Set from the start of a step's coroutine until it finishes; while set, Update ignores all
    /// keys and issues no new step.
    /// </summary>
    private bool m_waitToFinishScreenshot = false;

    /// <summary>
    /// Number of steps per run; with the default of 60 and m_maxNormalizedPlaybackTime of 1, step
    /// times are 0, 1/60, … 59/60.
    /// </summary>
    [SerializeField]
    private int m_maxImageCount = 60;

    /// <summary>
    /// Clip time reached at the step count, so steps are spread over [0, this value).
    /// </summary>
    private float m_maxNormalizedPlaybackTime = 1.0f;

    private Caustics m_directionalLightCaustics;
    private WaterLook m_waterLook;
    private Animation m_animation;
    /// <summary>
    /// Reuses an existing Animation or adds one, so the clip always has a component to play on; the
    /// caustics and water-look objects are found once here for the Keypad0 toggle and the capture
    /// clear-flag check.
    /// </summary>
    private void Awake()
    {
        m_animation = GetComponent<Animation>();
        if (m_animation == null)
        {
            m_animation = this.gameObject.AddComponent<Animation>();
        }
        m_directionalLightCaustics = GameObject.FindObjectOfType<Caustics>();
        m_waterLook = GameObject.FindObjectOfType<WaterLook>();
    }

    // Start is called before the first frame update
    void Start()
    {
        m_screenshotHelper = ScreenshotHelper.CreateScreenshotHelper();
    }

    // Update is called once per frame
    void Update()
    {
        // Keys are read only while no step is pending, so each step finishes before the next one
        // begins.
        if (!m_waitToFinishScreenshot)
        {
            if (Input.GetKeyDown(KeyCode.Space))
            {
                // The clip is built before the mode changes, because playAndCapture reads it later
                // in this same frame.
                initPlayOrCapture();
                m_renderMode = Render_Mode.PLAY;
            }
            else if (Input.GetKeyDown(KeyCode.KeypadEnter) )
            {
                initPlayOrCapture();
                m_renderMode = Render_Mode.CAPTURE;
            }
            else if (Input.GetKeyDown(KeyCode.Keypad0))
            {
                // Flips whether the directional light's caustic cookies update.
                m_directionalLightCaustics.setUpdateCookies(!m_directionalLightCaustics.getUpdateCookies());
            }
            else if (Input.GetKeyDown(KeyCode.Keypad1))
            {
                // Toggles the overview UI and the info section, each based on its own current
                // active state.
                OverviewReferences.refs.UI_OverviewController.gameObject.SetActive(!OverviewReferences.refs.UI_OverviewController.gameObject.activeSelf);
                OverviewReferences.refs.UI_InfoSection_GameObject.SetActive(!OverviewReferences.refs.UI_InfoSection_GameObject.gameObject.activeSelf);
            }
            else if (Input.GetKeyDown(KeyCode.Keypad2))
            {
                OverviewSceneIndex.instance.m_tours.gameObject.SetActive(!OverviewSceneIndex.instance.m_tours.gameObject.activeSelf);
            }
            else if (Input.GetKeyDown(KeyCode.Keypad3))
            {
                OverviewReferences.refs.m_worldUiCanvas.gameObject.SetActive(!OverviewReferences.refs.m_worldUiCanvas.gameObject.activeSelf);
            }
            else if (Input.GetKeyDown(KeyCode.KeypadPlus))
            {
                Transform mainCamera = MainCameraManager.instance.currentMainCameraTransform;
                // Records the current main-camera pose as a new scene object; only its transform
                // is used later.
                GameObject go = new GameObject();
                Transform waypoint = go.transform;
                waypoint.position = mainCamera.position;
                waypoint.rotation = mainCamera.rotation;
                m_animationPoints.Add(waypoint);
            }
            else if (Input.GetKeyDown(KeyCode.KeypadMinus))
            {
                // Destroys every recorded waypoint object and empties the list.
                foreach(Transform t in m_animationPoints)
                {
                    Destroy(t.gameObject);
                }
                m_animationPoints.Clear();
            }

            // At most one step is issued per frame, and only while no coroutine is pending.
            if (m_renderMode == Render_Mode.PLAY)
            {
                playAndCapture(false);
            }
            else if(m_renderMode == Render_Mode.CAPTURE)
            {
                playAndCapture(true);
            }

        }
    }

    private void OnDrawGizmos()
    {
        // When there are at least two waypoints, draws the same sampled path that
        // initPlayOrCapture keys, as magenta spheres.
        if(m_animationPoints.Count > 1)
        {
            if (m_isTurntable)
            {

                // Turntable padding closes the loop: waypoints p0..p(n-1) become p(n-2), p(n-1),
                // p0..p(n-1), p0, p1 (n+4 entries), so the curve through the real points has
                // neighbours on both ends. For n = 3 the list is p1, p2, p0, p1, p2, p0, p1.
                m_animationPoints.Insert(0, m_animationPoints[m_animationPoints.Count - 1]);
                m_animationPoints.Insert(0, m_animationPoints[m_animationPoints.Count - 2]);
                m_animationPoints.Add(m_animationPoints[2]);
                m_animationPoints.Add(m_animationPoints[3]); ;
            }
            var splineArray = new Vector3[m_animationPoints.Count];
            for (int i = 0; i < m_animationPoints.Count; i++)
            {
                splineArray[i] = m_animationPoints[i].position;
            }

            // Chosen so segments × (points between + 1) is about 60: 4 points give 3 segments and
            // ceil(20 − 1) = 19, so 3 × 20 = 60; 2 points give 59. In turntable mode the count
            // includes the four padding entries.
            int numberOfPointsBetweenPoints = Mathf.CeilToInt(60f / (m_animationPoints.Count - 1) - 1);
            var splinePositions = CatmulRomSpline.computeCatmullRomSpline(splineArray, numberOfPointsBetweenPoints, false, m_tangentFactor);
            if(m_isTurntable)
            {
                // With k points between waypoints, drops (k+1)×2 samples from the end and k+2 from
                // the start to cut away the padding segments.
                for (int i =0; i < (numberOfPointsBetweenPoints + 1) * 2; ++i)
                {
                    splinePositions.RemoveAt(splinePositions.Count - 1);
                }

                for (int i = 0; i < (numberOfPointsBetweenPoints + 2); ++i)
                {
                    splinePositions.RemoveAt(0);
                }
            }
            for (int i = 0; i < splinePositions.Count; i++)
            {
                Gizmos.color = Color.magenta;
                Gizmos.DrawWireSphere(splinePositions[i], 3);
            }

            // Removes the four padding entries so the list again holds only the recorded
            // waypoints; the entries are references to the same transforms, so nothing is
            // destroyed.
            if (m_isTurntable)
            {
                m_animationPoints.RemoveAt(m_animationPoints.Count - 1);
                m_animationPoints.RemoveAt(m_animationPoints.Count - 1);
                m_animationPoints.RemoveAt(0);
                m_animationPoints.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// Builds the clip from the current waypoints and puts the scene into stepped playback. With
    /// fewer than two waypoints no clip is built, but the camera controller is still disabled and
    /// the counter reset.
    /// </summary>
    private void initPlayOrCapture()
    {
        if (m_animationPoints.Count > 1)
        {
            if (m_isTurntable)
            {

                // Uses the same padding and trimming as OnDrawGizmos, so the keyed path matches
                // the drawn one.
                m_animationPoints.Insert(0, m_animationPoints[m_animationPoints.Count - 1]);
                m_animationPoints.Insert(0, m_animationPoints[m_animationPoints.Count - 2]);
                m_animationPoints.Add(m_animationPoints[2]);
                m_animationPoints.Add(m_animationPoints[3]); ;
            }
            var splineArray = new Vector3[m_animationPoints.Count];
            for (int i = 0; i < m_animationPoints.Count; i++)
            {
                splineArray[i] = m_animationPoints[i].position;
            }

            int numberOfPointsBetweenPoints = Mathf.CeilToInt(60f / (m_animationPoints.Count - 1) - 1);
            var splinePositions = CatmulRomSpline.computeCatmullRomSpline(splineArray, numberOfPointsBetweenPoints, false, m_tangentFactor);
            if (m_isTurntable)
            {
                for (int i = 0; i < (numberOfPointsBetweenPoints + 1) * 2; ++i)
                {
                    splinePositions.RemoveAt(splinePositions.Count - 1);
                }

                for (int i = 0; i < (numberOfPointsBetweenPoints + 2); ++i)
                {
                    splinePositions.RemoveAt(0);
                }
            }
            // Each axis gets its own keyframe array, because an AnimationCurve holds a single
            // scalar.
            Keyframe[] posXKF = new Keyframe[splinePositions.Count];
            Keyframe[] posYKF = new Keyframe[splinePositions.Count];
            Keyframe[] posZKF = new Keyframe[splinePositions.Count];

            for (int i = 0; i < splinePositions.Count; ++i)
            {
                // Key times are i/Count, so they start at 0 and stop one step short of 1; 60
                // samples end at 59/60.
                float t = (i * 1f)/(splinePositions.Count);
                posXKF[i] = new Keyframe(t, splinePositions[i].x);
                posYKF[i] = new Keyframe(t, splinePositions[i].y);
                posZKF[i] = new Keyframe(t, splinePositions[i].z);
            }

            AnimationCurve posXCurve = new AnimationCurve(posXKF);
            AnimationCurve posYCurve = new AnimationCurve(posYKF);
            AnimationCurve posZCurve= new AnimationCurve(posZKF);

            
            // now do that to the rotations
            var rotSplineArray = new Vector3[m_animationPoints.Count];
            for (int i = 0; i < m_animationPoints.Count; i++)
            {
                // Rotations are splined as Euler angles, with the builder's third argument true
                // here and false for positions, and turned back into quaternions below.
                rotSplineArray[i] = (m_animationPoints[i].rotation.eulerAngles);
            }

            var splineEulerAngles = CatmulRomSpline.computeCatmullRomSpline(rotSplineArray, numberOfPointsBetweenPoints, true, m_tangentFactor);

            if (m_isTurntable)
            {
                for (int i = 0; i < (numberOfPointsBetweenPoints + 1) * 2; ++i)
                {
                    splineEulerAngles.RemoveAt(splineEulerAngles.Count - 1);
                }

                for (int i = 0; i < (numberOfPointsBetweenPoints + 2); ++i)
                {
                    splineEulerAngles.RemoveAt(0);
                }
            }

            Keyframe[] rotXKF = new Keyframe[splineEulerAngles.Count];
            Keyframe[] rotYKF = new Keyframe[splineEulerAngles.Count];
            Keyframe[] rotZKF = new Keyframe[splineEulerAngles.Count];
            Keyframe[] rotWKF = new Keyframe[splineEulerAngles.Count];

            for (int i = 0; i < splineEulerAngles.Count; ++i)
            {
                float t = (i * 1f) / (splineEulerAngles.Count);
                // Each sample is stored as four quaternion components, and the clip interpolates
                // each component separately between keys.
                var rotQ = Quaternion.Euler(splineEulerAngles[i]);
                rotXKF[i] = new Keyframe(t, (rotQ.x));
                rotYKF[i] = new Keyframe(t,(rotQ.y ));
                rotZKF[i] = new Keyframe(t, (rotQ.z));
                rotWKF[i] = new Keyframe(t, (rotQ.w));
            }

            AnimationCurve rotXCurve = new AnimationCurve(rotXKF);
            AnimationCurve rotYCurve = new AnimationCurve(rotYKF);
            AnimationCurve rotZCurve = new AnimationCurve(rotZKF);
            AnimationCurve rotWCurve = new AnimationCurve(rotWKF);

            AnimationClip animClip = new AnimationClip();
            // Curves set with SetCurve at runtime need a legacy clip, and the Animation component
            // plays only legacy clips.
            animClip.legacy = true;
            // The empty path binds the curves to this object's own Transform, so the clip moves
            // this object, and its pose is later copied to the camera.
            animClip.SetCurve(string.Empty, typeof(Transform), "localPosition.x", posXCurve);
            animClip.SetCurve(string.Empty, typeof(Transform), "localPosition.y", posYCurve);
            animClip.SetCurve(string.Empty, typeof(Transform), "localPosition.z", posZCurve);
            animClip.SetCurve(string.Empty, typeof(Transform), "localRotation.x", rotXCurve);
            animClip.SetCurve(string.Empty, typeof(Transform), "localRotation.y", rotYCurve);
            animClip.SetCurve(string.Empty, typeof(Transform), "localRotation.z", rotZCurve);
            animClip.SetCurve(string.Empty, typeof(Transform), "localRotation.w", rotWCurve);

            // Any earlier clip with this name is replaced, so a rebuild after waypoint edits takes
            // effect.
            if(m_animation.GetClip("test") != null)
            {
                m_animation.RemoveClip("test");
            }

            m_animation.AddClip(animClip, "test");


            // The padding is removed only after both splines are built, because the rotation
            // spline also reads the padded list.
            if (m_isTurntable)
            {
                m_animationPoints.RemoveAt(m_animationPoints.Count - 1);
                m_animationPoints.RemoveAt(m_animationPoints.Count - 1);
                m_animationPoints.RemoveAt(0);
                m_animationPoints.RemoveAt(0);
            }
            // Speed zero holds the clip still, and playAndCapture sets its time directly on each
            // step.
            m_animation["test"].speed = 0f;

            m_animation.Play("test");
        }
        // Disables the camera controller's parent so it does not move the camera during the run;
        // playAndCapture enables it again at the end.
        OverviewReferences.refs.perspectiveCameraController.transform.parent.gameObject.SetActive(false);
        m_currentImageCount = 0;
    }
    private void playAndCapture(bool captureScreenshot)
    {

        // Runs until m_maxImageCount steps have been issued, or at once when no clip was built,
        // then stops the clip and hands the camera back.
        if (m_currentImageCount >= m_maxImageCount || m_animation["test"] == null)
        {
            // Setting OFF makes Update stop calling this; Stop halts the clip but leaves it
            // attached for the next run.
            m_renderMode = Render_Mode.OFF;
            m_animation.Stop("test");
            OverviewReferences.refs.perspectiveCameraController.transform.parent.gameObject.SetActive(true);
        }
        else
        {
          // Step n of m_maxImageCount maps to n / max × m_maxNormalizedPlaybackTime; with 60
          // steps, step 30 plays time 0.5.
          float normalizedTimePlayback =  m_currentImageCount * 1f / (m_maxImageCount * 1f) * m_maxNormalizedPlaybackTime;

          m_animation["test"].time = normalizedTimePlayback;

            // The camera move and the capture happen in the coroutine after the animation is
            // applied, and Update stays blocked until it clears the wait flag.
            StartCoroutine(waitForAnimationToApplyAndTakeScreenshot(captureScreenshot));

            Debug.Log(m_currentImageCount + " " + normalizedTimePlayback);
            m_currentImageCount++;

        }


    }

    IEnumerator waitForAnimationToApplyAndTakeScreenshot(bool captureScreenshot)
    {
        m_waitToFinishScreenshot = true;
        // Waiting for the end of the frame lets the animation system write the sampled pose to
        // this transform first.
        yield return new WaitForEndOfFrame();
        if(!captureScreenshot)
        {
            // Slows stepping in play mode; capture mode runs without the delay.
            yield return new WaitForSeconds(0.05f);
        }
        MainCameraManager.instance.currentMainCameraTransform.position = transform.position;
        MainCameraManager.instance.currentMainCameraTransform.rotation = transform.rotation;
        // A further end-of-frame wait lets the moved camera render once before the capture.
        yield return new WaitForEndOfFrame();
        if (captureScreenshot)
        {
            Camera cameraToUse = MainCameraManager.instance.CurrentMainCamera;
            var cameraClearFlags = cameraToUse.clearFlags;
            // When the water effect is on and diving is allowed, the camera clears to a solid
            // color for the shot; its original flags are restored one frame later.
            if(m_waterLook.isWaterOn && m_waterLook.isAllowedToDive())
            {
                cameraToUse.clearFlags = CameraClearFlags.SolidColor;
            }
            // The step that started this has already counted itself.
            takeScreenshot(cameraToUse, m_width, m_height, getScreenShotName(m_currentImageCount - 1));
            yield return new WaitForEndOfFrame();
            cameraToUse.clearFlags = cameraClearFlags;
        }
        m_waitToFinishScreenshot = false;
    }

    /// <summary>
    /// Renders the camera once into a temporary render texture of the given size with a 32-bit
    /// depth buffer, reads the result back into a texture through RenderTexture.active and writes
    /// it as a PNG. The camera's target and the active render texture are restored afterwards.
    /// </summary>
    private void takeScreenshot(Camera camera, int width, int height, string filename)
    {
        Texture2D tex = new Texture2D(width, height, TextureFormat.ARGB32, false);
        RenderTexture renderTexture = new RenderTexture(width, height, 32);
        RenderTexture oldTargetTexture = camera.targetTexture;
        RenderTexture oldRenderTexture = RenderTexture.active;

        camera.targetTexture = renderTexture;

        camera.Render();
        RenderTexture.active = renderTexture;
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        var bytes = tex.EncodeToPNG();

        // create folder if it doesnt exist
        string directoryPath = Path.GetDirectoryName(filename);
        // Creates the per-reef folder on the first capture.
        if(!Directory.Exists(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
        }


        File.WriteAllBytes(filename, bytes);

        camera.targetTexture = oldTargetTexture;
        RenderTexture.active = oldRenderTexture;
        // Both temporary objects are destroyed on every call, so repeated captures do not pile up
        // textures.
        Destroy(renderTexture);
        Destroy(tex);
    }
    /// <summary>
    /// Builds persistentDataPath/threesixty/&lt;reef id&gt;/&lt;imageNumber&gt;.png, so step 0 is
    /// written as 0.png in the reef's folder.
    /// </summary>
    private string getScreenShotName(int imageNumber)
    {
        return Application.persistentDataPath + "/threesixty" +  @"/" + ReefInfo.instance.m_reef.id + @"/" + imageNumber +  ".png";
    }
    /// <summary>
    /// Builds a project-relative .anim path from the reef id; reef id R gives
    /// Assets/Rendering/ThreeSixtySlider/Animations/R_a_1.anim.
    /// </summary>
    private string getClipSaveFilePath()
    {
        return "Assets/Rendering/ThreeSixtySlider/Animations/" +

            ReefInfo.instance.m_reef.id + "_a_1" + ".anim";
    }
}
