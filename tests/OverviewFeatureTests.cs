/*
 * Drives the reef overview's features through the UI of a running player and checks the results in
 * the screen text, the log, the scene objects and the files written under DataPath. Most tests
 * open the reef with OpenReef, which spawns a LoadingDefinition for the reef, loads scene 2 and
 * waits for the scene initializer before running three frames; the commands passed to Do then tap,
 * drag, pinch or choose by object name or screen point. A second class opens the reef without the
 * content server, and a third checks single rules on a bare engine by building the components it
 * needs itself.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Player;
using Xunit;
using Commands = Player.Commands;
using Object = UnityEngine.Object;

// The reef overview's features (jobs 28-34) in FL_KEYS001, entered behind the licence check with a LoadingDefinition.
public class OverviewFeatureTests : PlayerTest
{
    /// <summary>
    /// Pass false when app initialization was already awaited, as after changing settings or when
    /// opening the reef a second time in one test.
    /// </summary>
    void OpenReef(bool firstTime = true)
    {
        if (firstTime) Assert.True(WaitFor(() => AppInitializer.instance.IsInitialized));
        LoadingDefinition.Spawn("FL_KEYS001", true);
        Engine.LoadScene(2);
        Assert.True(WaitFor(() => SceneInitializer.instance != null && SceneInitializer.instance.isSceneInitialized));
        Engine.RunFrames(3);
    }

    /// <summary>
    /// Finds the object by the name the Do commands use and returns its component of type T.
    /// </summary>
    static T Find<T>(string name) where T : Component => Commands.Find(name).GetComponent<T>();
    static string SceneName => SceneManager.GetActiveScene().name;

    [Fact]
    public void GalleryShowsHotspotTourAndFloraPicturesWithAuthorsAndPagesThroughThem()
    {
        OpenReef();
        Do("tap MenuToggle", "tap DiveSiteInfoTab");
        // The reef's pictures are downloaded and their thumbnails made and cached for the strip on the info page.
        Assert.True(WaitFor(() => LocalDataManager.isLocalReefThumbnailAvailable("FL_KEYS001", "p1.jpg")
            && LocalDataManager.isLocalReefThumbnailAvailable("FL_KEYS001", "FL_KEYS001_map.png")));
        // Scrolls the info panel by 300 before tapping h001's image, which opens the gallery on
        // that hotspot's title.
        Do("drag DiveSiteInfoPanel/Scroll 0 300", "tap h001/Image");
        Assert.Contains("Title: Elkhorn patch", Screen);
        // Previous and then Next twice move across the pictures, and each page shows its own
        // author line.
        Do("tap PreviousButton");
        Assert.Contains("Author: © Dive Atlas", Screen);
        Do("tap NextButton", "tap NextButton");
        Assert.Contains("Author: © Reef Survey Team", Screen);
        // Tapping the thumbnail returns the gallery to the picture whose author was shown before.
        Do("tap Thumbnails/Thumbnail(Clone)");
        Assert.Contains("Author: © Dive Atlas", Screen);
        // The strip's thumbnails load asynchronously, so the test waits until two RawImages under
        // Thumbnails have a texture.
        Assert.True(WaitFor(() => Object.FindObjectsOfType<RawImage>().Count(r => r.transform.parent.parent.name == "Thumbnails" && r.texture != null) == 2));
        Do("tap CloseButton", "tap HotspotsTab", "tap t001/Image");
        Assert.Contains("Title: Garden loop", Screen);
        Do("tap CloseButton", "tap DiveSiteInfoTab", "tap FloraAndFaunaToggle", "tap crabs1");
        Assert.Contains("Title: crabs", Screen);
        Assert.Contains("Author: © CyraLix", Screen);
        Assert.Equal(8, Find<RawImage>("Picture").texture.width);
    }

    // A picture already loaded for showing keeps its full image when its thumbnail is made from it.
    [Fact]
    public void ThumbnailMadeFromALoadedPictureLeavesItsFullImage()
    {
        Assert.True(WaitFor(() => AppInitializer.instance.IsInitialized));
        var picture = new Reef.Picture { link = "p1.jpg" };
        Texture2D thumb = null;
        // GetPicture fills picture.fullImage asynchronously; its callback is ignored and the wait
        // polls the field instead.
        ReefDataUtil.GetPicture("FL_KEYS001", picture, t => { });
        Assert.True(WaitFor(() => picture.fullImage != null));
        ReefDataUtil.GetOrCreateThumbnail("FL_KEYS001", picture, t => thumb = t);
        Assert.True(WaitFor(() => thumb != null));
        // One more frame lets any work queued after the thumbnail callback run before fullImage is
        // checked again.
        Engine.RunFrames(1);
        Assert.True(picture.fullImage != null);
    }

    [Fact]
    public void PlanModeDrawsInThePickedColourOnTheViewAndOnAGalleryMapAndSavesThePlan()
    {
        OpenReef();
        // Colour 2 is picked and a stroke is drawn from (600,300) 100 pixels to the right; then,
        // with RemoveToggle on, a second stroke is drawn at y 400.
        Do("tap PlanButton", "tap ColorPicker", "tap Color2", "drag 600 300 100 0", "tap RemoveToggle", "drag 600 400 100 0");
        var plan = (Texture2D)Find<RawImage>("PlanImage").texture;
        // Pixel 650 lies halfway along the first stroke, so at y 300 it has the picked colour,
        // red; the plan texture is 1280 wide.
        Assert.Equal((1280, Color.red), (plan.width, plan.GetPixel(650, 300)));
        // The second stroke ran in remove mode, so its pixel is not red.
        Assert.NotEqual(Color.red, plan.GetPixel(650, 400));
        Do("tap SaveButton");
        var saved = new Texture2D(2, 2);
        // Assert.Single demands exactly one PNG in Plans; LoadImage resizes the 2 by 2 texture to
        // the file's size, so pixel (650,300) can be read back.
        saved.LoadImage(File.ReadAllBytes(Assert.Single(Directory.GetFiles(Path.Combine(DataPath, "Plans"), "*.png"))));
        Assert.Equal(Color.red, saved.GetPixel(650, 300));
        Assert.True(Logged("[Analytics] CustomEvent PlanMode_PlanSaved [Method, SaveInApp]"));
        Do("tap UI_Planmode/CloseButton");
        Assert.DoesNotContain("SaveButton", Screen);

        // Only the reef's own pictures (named by its id) offer plan mode: the map yes, the photo no.
        Do("tap MenuToggle", "tap DiveSiteInfoTab", "drag DiveSiteInfoPanel/Scroll 0 300", "tap h001/Image");
        Assert.Contains("PlanOnImageButton", Screen);
        Do("tap NextButton");
        Assert.DoesNotContain("PlanOnImageButton", Screen);
        Do("tap PreviousButton", "tap PlanOnImageButton");
        // Planning on the map gives the plan texture the map's own size, 12 by 8, instead of the
        // 1280 wide one.
        Assert.Equal((12, 8), (Find<RawImage>("PlanImage").texture.width, Find<RawImage>("PlanImage").texture.height));
    }

    [Fact]
    public void HotspotMarkersSitOnTheTerrainFollowTheLanguageAndOpenTheirGallery()
    {
        OpenReef();
        // Markers are looked up under the world UI canvas by the prefix MARKER_HOTSPOT_ followed
        // by the hotspot id.
        var markers = new[] { "h001", "h002" }.Select(id => OverviewReferences.refs.m_worldUiCanvas.transform.Find("MARKER_HOTSPOT_" + id).gameObject).ToArray();
        // Shown when their thumbnails arrive (after the scene is initialized), then set onto the terrain (top -5 and -14).
        Assert.True(WaitFor(() => markers.All(m => m.activeSelf)));
        Engine.RunFrames(2);
        Assert.Equal(-5f, markers[0].transform.position.y, 2);
        Assert.Equal(-14f, markers[1].transform.position.y, 2);
        // Choosing language 0 relabels the markers; the label comes out in capitals while the
        // gallery title keeps its case.
        Do("tap MenuToggle", "tap SettingsTab", "choose LanguageDropdown 0", "tap MenuToggle");
        Assert.Equal("SANDRINNE", markers[1].GetComponent<Hotspot2>().m_label.text);
        Do("tap MARKER_HOTSPOT_h002");
        Assert.Contains("Title: Sandrinne", Screen);
        Assert.Contains("Author: © Reef Survey Team", Screen);
    }

    [Fact]
    public void TourIsDrawnAsALineWithConesAndListedWithLengthDepthAndTime()
    {
        OpenReef();
        var tour = GameObject.Find("TOUR_t001");
        var line = tour.GetComponent<LineRenderer>();
        // The line starts and ends at the tour's first and last points, within 0.01.
        Assert.True(Vector3.Distance(new Vector3(-30f, -12f, -30f), line.GetPosition(0)) < 0.01f);
        Assert.True(Vector3.Distance(new Vector3(30f, -12f, 20f), line.GetPosition(line.positionCount - 1)) < 0.01f);
        // There is one cone for each started block of 20 line points: 41 points give (41 + 19) /
        // 20 = 3 cones, and 40 give 2.
        Assert.Equal((line.positionCount + 19) / 20, tour.GetComponentsInChildren<MeshFilter>().Length);
        // A tour of a single point: a one-point line with its one cone.
        var single = Object.Instantiate(OverviewReferences.prefabs.m_tourPrefab).GetComponent<TourController>();
        single.m_points = new List<Vector3> { new Vector3(0f, -10f, 0f) };
        single.Init();
        Assert.Equal((1, 1), (single.GetComponent<LineRenderer>().positionCount, single.GetComponentsInChildren<MeshFilter>().Length));
        Do("tap MenuToggle", "tap HotspotsTab");
        // With the settings unchanged, the tour's figures are listed in metres and minutes.
        Assert.Contains("Length: 86 m", Screen);
        Assert.Contains("DeepestPoint: 12 m", Screen);
        Assert.Contains("Duration: 45 min", Screen);
    }

    [Fact]
    public void DepthUnderThePointerTheDepthGridAndTheMapScaleAreInTheUsersUnit()
    {
        Assert.True(WaitFor(() => AppInitializer.instance.IsInitialized));
        // The unit is changed before the reef opens, so OpenReef(false) skips the second wait.
        AppSettings.instance.Localization.UserDistanceUnitType = Localization.DistanceUnitType.Foot;
        OpenReef(false);
        // Tapping at (640,300) gives the same 44.6 ft in the pointer readout, the mouse-over depth
        // and the tour readout, each in its own format.
        Do("tap 640 300");
        Assert.Contains("DepthUnderPointer: 44.6 ft", Screen);
        Assert.Contains("MouseOverDepth: -44.6ft", Screen);
        Assert.Contains("MouseOverTour: 44.6ft", Screen);
        Assert.Contains("DepthLabel(Clone): ▼-45.9", Screen);
        // In the 2D view the scale text is also given in feet.
        Do("tap View2D", "wait 0.5");
        Assert.Contains("Text: 108.3 ft", Screen);
        Do("tap View2D", "tap MenuToggle", "tap HotspotsTab");
        // The tour length listed as 86 m in the metre test reads 283 ft here.
        Assert.Contains("Length: 283 ft", Screen);
    }

    [Fact]
    public void LooksChangeWhenTheCameraGoesUnderWater()
    {
        OpenReef();
        var water = Object.FindObjectOfType<SimpleWater>();
        // Kit.Get fetches a named member of the object: here the first god ray's transform and the
        // caustic materials.
        var ray = ((Transform)Kit.Get(Object.FindObjectOfType<Godrays>(), "m_godRay_0")).gameObject;
        var sun = GameObject.Find("Directional Light").GetComponent<Light>();
        var snow = Find<Image>("Snow").material;
        var caustics = ((Material[])Kit.Get(Object.FindObjectOfType<CausticsAnimator>(), "m_targetMaterials"))[0];
        var marker = GameObject.Find("MARKER_HOTSPOT_h003").transform;
        var fade = Object.FindObjectOfType<FadeBehaviour>();
        // The values above water are kept so they can be compared once the camera is under.
        float snowAbove = snow.GetFloat("_yOffset"), fadeAbove = fade.fadeValue;
        Vector4 wavesAbove = caustics.GetVector("_WaveOffset");
        Color sunAbove = sun.color;
        Assert.Equal((true, false, false, false), (water.frontGO.activeSelf, water.backGO.activeSelf, RenderSettings.fog, ray.activeSelf));

        Do("tap Divemode");
        // Touch 0 starts on the joystick's centre and moves 100 pixels up, held for one second of
        // engine time.
        Vector2 stick = UnityEngine.EventSystems.UIHit.ScreenCenterOf((RectTransform)Commands.Find("JoystickLeft").transform);
        InputSimulation.BeginTouch(0, stick);
        InputSimulation.MoveTouch(0, stick + new Vector2(0f, 100f));
        Engine.RunSeconds(1f);
        Transform cam = MainCameraManager.instance.currentMainCameraTransform;
        // Below y 0 the four flags are expected to flip, and the light, snow, caustics and fade
        // values to change.
        Assert.True(cam.position.y < 0f);
        Assert.Equal((false, true, true, true), (water.frontGO.activeSelf, water.backGO.activeSelf, RenderSettings.fog, ray.activeSelf));
        Assert.NotEqual(sunAbove, sun.color);
        Assert.NotEqual(snowAbove, snow.GetFloat("_yOffset"));
        Assert.NotEqual(wavesAbove, caustics.GetVector("_WaveOffset"));
        Assert.NotEqual(fadeAbove, fade.fadeValue);
        // Under water the hotspot marker's rotation matches the camera's to within 0.1 degree.
        Assert.True(Quaternion.Angle(cam.rotation, marker.rotation) < 0.1f);
        // Swimming forward: the particles streaming front to back emit more than those streaming back to front.
        float Rate(string dir) => Commands.Find("WaterBlister_" + dir).GetComponent<ParticleSystem>().emission.rateOverTime.constant;
        Assert.True(Rate("FrontToBack") > Rate("BackToFront"));
        // Five frames later the god ray's tint alpha must differ, so the ray keeps animating.
        float alpha = ray.GetComponent<MeshRenderer>().material.GetColor("_TintColor").a;
        Engine.RunFrames(5);
        Assert.NotEqual(alpha, ray.GetComponent<MeshRenderer>().material.GetColor("_TintColor").a);
    }

    [Fact]
    public void GestureTutorialStepsThroughRotateDragZoomAndIsRemembered()
    {
        OpenReef();
        // steps[i] is the label expected after gestures[i]; the tutorial opens on the Rotate step.
        string[] steps = { "Drag:", "ZoomIn:", "ZoomOut:", "Congratulation:" };
        string[] gestures = { "drag 640 300 200 0", "drag2 640 300 100 50", "pinch 640 360 100 400", "pinch 640 360 400 100" };
        Assert.Contains("Rotate:", Screen);
        for (int i = 0; i < 4; i++)
        {
            Do(gestures[i]);
            Assert.Contains(steps[i], Screen);
        }
        // After the four gestures, tutorial state 4 is stored in the player prefs.
        Assert.Equal(4, PlayerPrefsDatabase.instance.getMobileInputTutorialState());
        // Opening the reef again with that state stored shows the AllAtOnce hint, which is gone
        // after 5.5 seconds.
        OpenReef(false);
        Assert.True(Commands.Find("AllAtOnce").activeSelf);
        Do("wait 5.5");
        Assert.DoesNotContain("AllAtOnce", Screen);
    }

    [Fact]
    public void BackReturnsToThePreviewOrTheRegionSceneTheReefWasOpenedFrom()
    {
        Assert.True(WaitFor(() => AppInitializer.instance.IsInitialized));
        OpenPreview();
        Do("tap Reef_FL_KEYS001");
        Assert.True(WaitFor(() => SceneName == "ReefScene" && SceneInitializer.instance.isSceneInitialized));
        Do("tap BackButton");
        Assert.True(WaitFor(() => SceneName == "preview"));
        Do("wait 0.5", "tap Region_FL_KEYS000");
        // The region scene shows a count of 3 before its intro is skipped and the reef is loaded
        // from its title.
        Assert.True(WaitFor(() => SceneName == "FL_KEYS000_LoaderScene" && Screen.Contains("Count: [3]")));
        Do("tap Skip", "tap FL_KEYS001_title/Load");
        Assert.True(WaitFor(() => SceneName == "ReefScene" && SceneInitializer.instance.isSceneInitialized));
        Do("tap BackButton");
        // Back now returns to the region scene rather than the preview.
        Assert.True(WaitFor(() => SceneName == "FL_KEYS000_LoaderScene" && Screen.Contains("Count: [3]")));
    }
}

// Without the content server: the reef, its info and its pictures come from the copies shipped in StreamingAssets.
public class OverviewOfflineTests : PlayerTest
{
    public OverviewOfflineTests() : base(false) { }

    [Fact]
    public void OnFirstLaunchTheShippedReefAndPicturesAreUsed()
    {
        Assert.True(WaitFor(() => AppInitializer.instance.IsInitialized));
        LoadingDefinition.Spawn("FL_KEYS001", true);
        Engine.LoadScene(2);
        // A marker shows once its thumbnail is made from the shipped picture.
        Assert.True(WaitFor(() => Object.FindObjectsOfType<Hotspot2>().Length == 3));
        // Both the reef JSON and the bundle are logged as forced from StreamingAssets.
        Assert.True(Logged("FORCING STREAMING ASSETS REEF JSON"));
        Assert.True(Logged("FORCING STREAMING ASSETS BUNDLE"));
        Assert.Contains("DivesiteName: Coral Garden", Screen);
    }
}

// The rules the overview's features rest on, on a bare engine.
public class OverviewFeatureRuleTests : EngineTest
{
    // A picture that cannot be read is skipped; the pictures after it still get their thumbnails.
    [Fact]
    public void ThumbnailChainGoesOnPastAPictureThatFailsToLoad()
    {
        // A readable PNG is copied to the reef's picture path; the list puts a missing file before
        // it, and the thumbnail targets are paired with the sources by index.
        string good = LocalDataManager.getLocalReefPicturePath("FL_KEYS001", "good.png");
        Directory.CreateDirectory(Path.GetDirectoryName(good));
        File.Copy(Path.Combine(Kit.Root, "src/Resources/FloraAndFauna/Pics/crabs.png"), good);
        string thumb = LocalDataManager.getLocalReefThumbnailPath("FL_KEYS001", "good.png");
        bool done = false;
        Loader.createThumbnailsRecursivelyOneAfterAnother(new Loader.CancelAllDownloads_Helper(),
            new List<string> { good + ".missing", good }, new List<string> { thumb + ".missing", thumb }, 0, () => done = true);
        // The completion callback must be reached within 10 seconds of engine time, after which
        // the good picture's thumbnail exists.
        Assert.True(Engine.RunUntil(() => done, 10f));
        Assert.True(File.Exists(thumb));
    }

    // Scaling on threads that do not divide the height: the last one takes the rows left over (RGB24 reads opaque).
    [Fact]
    public void ThreadedScaleFillsEveryRow()
    {
        var target = new Texture2D(1, 1);
        bool done = false;
        // With a 2 by 3 target and 2 threads, 3 / 2 gives each thread 1 row, so the last thread
        // also takes row 2, the one read below.
        CoroutineHelper.Start(new ThreadedTextureScale(new Texture2D(4, 4, TextureFormat.RGB24, false), target, 2, 3).ThreadedScale(2), () => done = true);
        Assert.True(Engine.RunUntil(() => done, 5f));
        Assert.Equal(1f, target.GetPixel(1, 2).a);
    }

    // UI_Planmode.getColor: six hue bands, saturation 0.5 keeps the hue, higher brightens, lower darkens (unclamped).
    [Theory]
    [InlineData(0f, 0.5f, 1f, 0f, 0f)]
    [InlineData(0.25f, 0.5f, 0.5f, 0f, 1f)]
    [InlineData(0.5f, 0.75f, 0.5f, 1.5f, 1.5f)]
    [InlineData(0.6f, 0.25f, -0.5f, 0.5f, -0.1f)]
    public void PlanColourFollowsHueAndSaturation(float hue, float saturation, float r, float g, float b)
    {
        // The plan UI is built inactive with its sliders set and then activated, so its fields are
        // assigned before it starts.
        var go = Kit.Go("Plan", null, false);
        var feature = go.Add<PlanmodeFeature>();
        var hueSlider = Kit.Slider(go.transform, "Hue");
        var satSlider = Kit.Slider(go.transform, "Saturation", 0f, 1f, saturation);
        var pm = go.Add<UI_Planmode>(("m_hueSlider", hueSlider), ("m_saturationSlider", satSlider), ("m_hueSliderBackground", Kit.Ui("Bg", hueSlider.transform).Add<RawImage>()),
            ("m_saturationSliderBackground", Kit.Ui("Bg", satSlider.transform).Add<RawImage>()), ("m_colorPickerToggle", Kit.Toggle(go.transform, "Picker")));
        go.SetActive(true);
        // updateHue is expected to store the mixed colour in the PlanmodeFeature's drawColor.
        pm.updateHue(hue);
        // Colours are compared as text, which Color.ToString rounds to three decimals, so float
        // noise does not fail the test.
        Assert.Equal(new Color(r, g, b, 1f).ToString(), feature.drawColor.ToString());
    }
}
