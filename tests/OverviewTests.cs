/*
 * Opens the reef overview scene on a served player and checks how it is built and cached, how its
 * looks, camera and dive mode respond to input, and what the menu shows. Each test opens the reef
 * through OpenReef, which waits for app initialization, spawns the LoadingDefinition, loads scene
 * 2 and waits until the scene initializer reports built. Units sets the user's distance and
 * temperature units before opening, and Hud, Value and DepthMarkers read back texts that depend on
 * them. Tests that open the reef more than once reuse what the earlier opening cached under
 * DataPath.
 */
using UnityEngine;
using Xunit;

// The reef overview scene ("ReefScene") of FL_KEYS001, entered behind the licence check with a LoadingDefinition.
public class OverviewTests : PlayerTest
{
    static bool Built => SceneInitializer.instance != null && SceneInitializer.instance.isSceneInitialized;
    static Transform Cam => Camera.main.transform;
    static GameObject Go(string name) => GameObject.Find(name);

    /// <summary>
    /// It always waits for app initialization, so it can be called again within a test after the
    /// scene was already built.
    /// </summary>
    void OpenReef()
    {
        Assert.True(WaitFor(() => AppInitializer.instance.IsInitialized));
        LoadingDefinition.Spawn("FL_KEYS001", true);
        Engine.LoadScene(2);
        Engine.RunFrames(2);
        Assert.True(WaitFor(() => Built));
        Engine.RunFrames(3);
    }

    /// <summary>
    /// Speed is always set to knots, which the dive HUD assertions depend on.
    /// </summary>
    static void Units(Localization.DistanceUnitType distance, Localization.TemperatureUnitType temperature = Localization.TemperatureUnitType.Celsius)
    {
        var l = AppSettings.instance.Localization;
        l.UserDistanceUnitType = distance;
        l.UserTemperatureUnitType = temperature;
        l.UserSpeedUnitType = Localization.SpeedUnitType.Knots;
    }

    static string Hud(string name) => Go("DiveStats/" + name).GetComponent<UnityEngine.UI.Text>().text;
    /// <summary>
    /// Parses the second space-separated word with the invariant culture, so a dot decimal in a
    /// text like 'Depth 9.8 ft' reads the same on any locale.
    /// </summary>
    static float Value(string hud) => float.Parse(hud.Split(' ')[1], System.Globalization.CultureInfo.InvariantCulture);
    /// <summary>
    /// Each entry is the marker's parent name, a space and its text, for example 'd001 46ft'.
    /// </summary>
    static string[] DepthMarkers() => Go("DepthMarkers").GetComponentsInChildren<TextMesh>().Select(t => t.transform.parent.name + " " + t.text).ToArray();

    [Fact]
    public void SceneIsBuiltFromTheServedReefAndItsCacheIsReusedAfterAnETagCheckAndOffline()
    {
        OpenReef();
        Assert.Contains("DivesiteName: Coral Garden", Screen);
        // On the first open the bundle is fetched with GET and its ETag is stored beside the
        // cached file.
        Assert.Contains("GET /FL/bundles/FL_KEYS001_001.bundle", Server.Requests);
        Assert.True(File.Exists(Path.Combine(DataPath, "reef_bundle", "FL_KEYS001_001.bundle.etag")));
        Assert.Equal(new[] { "d001", "d002", "950" }, DepthMarkers().Select(m => m.Split(' ')[0]));
        Assert.True(WaitFor(() => Go("MARKER_HOTSPOT_h001") != null && Go("MARKER_HOTSPOT_h002") != null));
        Assert.NotNull(Go("TOUR_t001"));

        // On the second open, with the request log cleared, only a HEAD checks the ETag; neither
        // the bundle nor the JSON is fetched again, and the bundle loads from its cached file.
        Server.Requests.Clear();
        OpenReef();
        Assert.Contains("HEAD /FL/bundles/FL_KEYS001_001.bundle", Server.Requests);
        Assert.DoesNotContain("GET /FL/bundles/FL_KEYS001_001.bundle", Server.Requests);
        Assert.DoesNotContain("GET /FL/FL_KEYS001/v001/FL_KEYS001.json", Server.Requests);
        Assert.True(Logged("Load SUCCESS from file://" + Path.Combine(DataPath, "reef_bundle", "FL_KEYS001_001.bundle")));

        // With the server gone, the reef JSON loads from its cached copy in reef_data.
        Server.Dispose();
        Server = null;
        Log.Clear();
        OpenReef();
        Assert.True(Logged("Load SUCCESS from file://" + Path.Combine(DataPath, "reef_data", "FL_KEYS001.json")));
        Assert.Contains("DivesiteName: Coral Garden", Screen);
    }

    [Fact]
    public void ReefServedWithoutETagIsCachedAndLoadedAgainAfterTheCheck()
    {
        // Without ETags the bundle is still cached, and the second open is expected to log the
        // remote file for it.
        Server.ETags = false;
        OpenReef();
        Assert.True(File.Exists(Path.Combine(DataPath, "reef_bundle", "FL_KEYS001_001.bundle")));
        OpenReef();
        Assert.True(Logged("Remote file for FL_KEYS001_001.bundle"));
    }

    [Fact]
    public void DepthMarkersShowTheirDepthInTheUsersUnit()
    {
        Assert.True(WaitFor(() => AppInitializer.instance.IsInitialized));
        Units(Localization.DistanceUnitType.Foot);
        OpenReef();
        // The third marker, named 950, shows two decimals while the other two show whole feet.
        Assert.Equal(new[] { "d001 46ft", "d002 16ft", "950 31.15ft" }, DepthMarkers());
    }

    [Fact]
    public void LodComponentsTakeTheirDistancesFromTheObjectNames()
    {
        OpenReef();
        var root = OverviewSceneIndex.instance.m_mediumres;
        // The distances follow the prefix, separated by underscores: 32, 16 and 8 for the octree
        // object, and 30 and 90 for the list, whose two children are its levels.
        var octree = new GameObject("octreelod_32_16_8");
        octree.transform.SetParent(root, false);
        var list = new GameObject("listlod_30_90");
        list.transform.SetParent(root, false);
        new GameObject("near").transform.SetParent(list.transform, false);
        new GameObject("far").transform.SetParent(list.transform, false);
        // Init again on the built reef, with the objects that the scene switched off on again.
        foreach (var t in root.parent.GetComponentsInChildren<Transform>(true)) t.gameObject.SetActive(true);
        OverviewSceneIndex.instance.Init();
        Engine.RunFrames(2);
        // The camera starts 94 units from the list's centre, beyond both distances, so no level shows; nearer than 90 the second does.
        Assert.False(list.transform.GetChild(0).gameObject.activeSelf || list.transform.GetChild(1).gameObject.activeSelf);
        // Pinching zooms in until the camera is nearer than 90, where the second child shows but
        // the first, at 30, still does not.
        Do("pinch 640 360 100 400");
        Assert.True(WaitFor(() => list.transform.GetChild(1).gameObject.activeSelf));
        Assert.False(list.transform.GetChild(0).gameObject.activeSelf);
    }

    [Fact]
    public void LooksSwapTheReefShadersAndTheLegendSliderSetsTheMaxDepth()
    {
        OpenReef();
        var reef = Go("reef").GetComponent<MeshRenderer>();
        // The Depth look puts the depth shader with its ramp on the reef, starting at a max depth
        // of 19 that the legend shows too.
        Do("tap Depth");
        Assert.Equal("Reef/Depth", reef.sharedMaterial.shader.name);
        Assert.Equal("DepthRamp", reef.sharedMaterial.GetTexture("_Ramp").name);
        Assert.Equal(19f, reef.sharedMaterial.GetFloat("_MaxDepth"), 2);
        Assert.Contains("Depth0: 19", Screen);
        // Dragging the legend slider down by 100 raises the max depth to 80 in both the material
        // and the legend.
        Do("drag DepthLegend/Slider 0 -100");
        Assert.Equal(80f, reef.sharedMaterial.GetFloat("_MaxDepth"), 2);
        Assert.Contains("Depth0: 80", Screen);
        // Grey in the 2D view uses the orthographic greyscale shader and sets the global water
        // state to 0; the water toggle in 3D brings back the Standard shader, water state 1 and
        // the front water.
        Do("tap Grey", "tap View2D");
        Assert.Equal("Reef/GreyscaleOrtho", reef.sharedMaterial.shader.name);
        Assert.Equal(0, Shader.GetGlobalInt("_WaterState"));
        Do("tap View2D", "tap WaterToggle");
        Assert.Equal("Standard", reef.sharedMaterial.shader.name);
        Assert.Equal(1, Shader.GetGlobalInt("_WaterState"));
        Assert.True(Go("Front").activeInHierarchy);

        // Choosing variant 1 in both dropdowns shows the full model with the B models and the big
        // building, in this order.
        Do("tap RawModelToggle", "choose RawModelDropdown 1", "choose BuildingsDropdown 1");
        Assert.Equal(new[] { "FullModel", "SpecialModel_B", "AdditionalModel_B", "BigBuilding" },
            Go("Models").GetComponentsInChildren<MeshRenderer>().Select(r => r.name));
    }

    [Fact]
    public void CameraOrbitsTurnsNorthPansZoomsResetsAndTheControlsToggleSwapsTheGestures()
    {
        OpenReef();
        Vector3 start = Cam.position;
        // A one-finger drag of 200 pixels orbits the camera by 20 to 40 degrees.
        Do("drag 640 360 200 0", "wait 0.5");
        Assert.InRange(Cam.eulerAngles.y, 20f, 40f);
        Do("tap NorthButton", "wait 1");
        // After North, the camera's forward, flattened onto the ground plane, is within 1 degree
        // of world forward.
        Assert.InRange(Vector3.Angle(Vector3.ProjectOnPlane(Cam.forward, Vector3.up), Vector3.forward), 0f, 1f);
        Vector3 p = Cam.position;
        Do("drag2 640 360 100 0", "wait 0.5");
        // Two fingers dragged right pan the camera left at nearly the same height.
        Assert.True(p.x - Cam.position.x > 1f && Mathf.Abs(p.y - Cam.position.y) < 0.5f, "two fingers pan " + Cam.position);
        p = Cam.position;
        Do("pinch 640 360 100 300", "wait 0.5");
        // Pinching outward moves the camera more than 5 units along its view.
        Assert.True(Vector3.Dot(Cam.position - p, Cam.forward) > 5f, "pinch zooms in " + Cam.position);
        Do("tap ResetViewButton");
        Assert.Equal(start, Cam.position);

        Do("tap View2D");
        float size = Camera.main.orthographicSize;
        p = Cam.position;
        Do("drag 640 360 200 0", "pinch 640 360 300 100", "wait 0.5");
        // In 2D a one-finger drag pans and pinching inward grows the orthographic size.
        Assert.True(Mathf.Abs(Cam.position.x - p.x) > 5f && Camera.main.orthographicSize > size, "2D pans and zooms out");
        Do("tap View2D", "tap ControlToggle", "wait 0.5");
        // With ControlToggle off, a one-finger drag keeps the yaw within 1 degree and pans
        // instead.
        Assert.Contains("ControlToggle [ ] \"h\"", Screen);
        Quaternion r = Cam.rotation;
        p = Cam.position;
        Do("drag 640 360 200 0", "wait 0.5");
        Assert.Equal(r.eulerAngles.y, Cam.eulerAngles.y, 1);
        Assert.True(p.x - Cam.position.x > 1f, "one finger pans once the controls are swapped");
    }

    [Fact]
    public void ACameraControllerWakingInTheBuiltReefTakesTheStartPose()
    {
        OpenReef();
        Do("drag 640 360 200 0", "wait 0.5");
        OverviewReferences.refs.perspectiveCameraController.SetActive(false);
        // AddComponent on an active object runs Awake and OnEnable at once, so the new controller
        // has already taken the start pose when the position is checked, without a frame being
        // run.
        new GameObject("PerspectiveCameraController").AddComponent<PerspectiveCameraController>();
        Assert.Equal(OverviewSceneIndex.instance.m_cameraStartTransform.position, Cam.position);
    }

    [Fact]
    public void CameraStaysWithinItsBoundsIn3DAnd2D()
    {
        OpenReef();
        for (int i = 0; i < 6; i++) Do("pinch 640 360 10 600");
        Engine.RunSeconds(1f);
        // The collision sweep keeps the camera (radius 0.3) on the reef's top at y -5 as it slides on.
        Assert.Equal(-4.7f, Cam.position.y, 1);
        // Close to the reef each finger step moves the camera less than 0.01: slow pans still add up.
        Vector3 p = Cam.position;
        for (int i = 0; i < 5; i++) Do("drag2 640 360 10 0");
        Engine.RunSeconds(1f);
        Assert.True(p.x - Cam.position.x > 0.2f, "slow pan " + Cam.position);
        for (int i = 0; i < 12; i++) Do("pinch 640 360 500 10");
        Engine.RunSeconds(1f);
        // The outer bounds: 1.75 times the largest extent of the model around it, above its floor.
        Assert.Equal(159.25f, Cam.position.y, 1);

        Do("tap View2D");
        // In 2D the orthographic size stops at 130 however far it zooms out, x stays within 65
        // either way despite wide drags, and zooming in stops at 10.
        for (int i = 0; i < 6; i++) Do("pinch 640 360 600 10", "drag 100 360 1000 0");
        Assert.Equal(130f, Camera.main.orthographicSize, 1);
        Assert.InRange(Cam.position.x, -65.01f, 65.01f);
        for (int i = 0; i < 10; i++) Do("pinch 640 360 10 600");
        Assert.Equal(10f, Camera.main.orthographicSize, 1);
    }

    [Fact]
    public void DiveModeSwimsByJoystickWithSpeedModesLightHudAndCompass()
    {
        Assert.True(WaitFor(() => AppInitializer.instance.IsInitialized));
        Units(Localization.DistanceUnitType.Foot);
        OpenReef();
        Do("tap Divemode", "wait 1");
        // The dive starts at divemodeStartTransform, 3 m deep (the waves move it a little).
        Assert.EndsWith(" ft", Hud("Depth"));
        // 3 m is about 9.84 ft; the range allows for the waves.
        Assert.InRange(Value(Hud("Depth")), 9.5f, 10.2f);
        Assert.Contains("Speed1 [x]", Screen);
        var stick = (RectTransform)Go("JoystickLeft").transform;
        Vector2 c = UnityEngine.EventSystems.UIHit.ScreenCenterOf(stick);
        // Holds the joystick 100 pixels up for a second and reads the speed while swimming, then
        // releases it and waits a second before checking forward progress; returns the speed in
        // knots.
        float SwimFor1s()
        {
            float z = Cam.position.z;
            InputSimulation.BeginTouch(0, c);
            InputSimulation.MoveTouch(0, c + new Vector2(0f, 100f));
            Engine.RunSeconds(1f);
            string hud = Hud("Speed");
            InputSimulation.EndTouch(0);
            Engine.RunSeconds(1f);
            Assert.EndsWith(" kn", hud);
            Assert.True(Cam.position.z - z > 0.3f, "swims forward");
            return Value(hud);
        }
        float scooter = SwimFor1s();
        // The first speed mode reads 1.6 to 2.6 knots, and Speed2 is expected to give 1.6 to 2.4
        // times that.
        Assert.InRange(scooter, 1.6f, 2.6f);
        Do("tap Speed2");
        Assert.InRange(SwimFor1s(), scooter * 1.6f, scooter * 2.4f);

        Do("tap LightToggle");
        Assert.True(Go("DivemodeLight").activeInHierarchy);
        var needle = Go("Compass/Needle").transform;
        float heading = needle.eulerAngles.z;
        Do("drag 1000 400 150 0", "wait 0.5");
        // Dragging the view by 150 pixels must turn the compass needle by more than 10 degrees.
        Assert.True(Mathf.Abs(Mathf.DeltaAngle(heading, needle.eulerAngles.z)) > 10f, "the compass turns with the view");
        Assert.False(Logged("NullReferenceException"));

        Do("tap UI_Divemode/BackButton");
        Assert.Contains("Divemode [button]", Screen);
        Assert.Equal(MainCameraManager.State.VIEW_3D, MainCameraManager.instance.cameraState);
    }

    [Fact]
    public void JoystickFollowsItsOwnFingerWhateverTheTouchOrder()
    {
        OpenReef();
        Do("tap Divemode", "wait 1");
        var joystick = InputManager.instance.joystickLeft;
        Vector2 c = UnityEngine.EventSystems.UIHit.ScreenCenterOf((RectTransform)joystick.transform);
        // Finger 1 takes the joystick first and pushes it up; finger 0 then lands elsewhere, and
        // the joystick must still follow finger 1 rather than the lower index.
        InputSimulation.BeginTouch(1, c);
        InputSimulation.MoveTouch(1, c + new Vector2(0f, 80f));
        Engine.RunSeconds(0.5f);
        InputSimulation.BeginTouch(0, new Vector2(1100f, 300f));
        Engine.RunSeconds(0.5f);
        Assert.True(joystick.input.y > 0.5f && Mathf.Abs(joystick.input.x) < 0.1f, "joystick " + joystick.input);
    }

    [Fact]
    public void MenuTabsShowTheDiveSiteInTheUsersUnitsAndEscapeClosesTheMenu()
    {
        Assert.True(WaitFor(() => AppInitializer.instance.IsInitialized));
        Units(Localization.DistanceUnitType.Foot, Localization.TemperatureUnitType.Fahrenheit);
        OpenReef();
        Do("tap MenuToggle");
        string info = Screen;
        // The info tab is shown in feet and Fahrenheit, with the temperature range, the depth
        // range and the hotspot titles.
        foreach (string line in new[] { "Title: Coral Garden", "Gps: 25°0.717'N   80°22.567'W", "Excerpt: Shallow garden of brain and elkhorn corals.",
            "Description: A sheltered reef", "Min: 75 °F", "Max: 84 °F", "Min: 33 ft", "Max: 82 ft", "Title: Elkhorn patch", "Title: Sand channel" })
            Assert.Contains(line, info);
        Do("tap FloraAndFaunaToggle");
        Assert.Equal(3, Go("FloraAndFauna/Content").GetComponentsInChildren<UnityEngine.UI.Image>().Length);
        Do("tap HotspotsTab");
        Assert.Contains("Title: Garden loop", Screen);
        Do("tap SettingsTab");
        Assert.Contains("LanguageDropdown [dropdown", Screen);
        Do("tap OtherAppsTab", "tap OtherAppsPanel/Florida");
        // Tapping an app in the other apps panel opens exactly one URL.
        Assert.Single(Application.OpenedURLs);
        Do("tap FAQTab");
        Assert.Contains("Question1: How do I move the view?", Screen);
        // Escape closes the menu: its tabs disappear and the toggle shows unticked.
        Do("key Escape");
        Assert.DoesNotContain("FAQTab", Screen);
        Assert.Contains("MenuToggle [ ]", Screen);
        // The menu opened in 2D, the view switched to 3D and, once the menu is closed, back: the 2D camera renders again.
        Do("tap View2D", "tap MenuToggle", "tap View2D", "tap MenuToggle", "tap View2D");
        Assert.True(MainCameraManager.instance.mainCameraTopDown.isActiveAndEnabled);
    }
}
