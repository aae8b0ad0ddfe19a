/*
 * Drives the whole player through PlayerTest's helpers and a local server. Each test starts or
 * restarts the program, sends text commands through Do, and then checks the screen text, log
 * lines, active scene, opened URLs and recorded analytics hits. Restart disposes the running
 * server before it starts a new one on the same DataPath, so stored preferences survive while the
 * app starts from scratch. Tests that touch the static PurchaseManager.StoreController, a listener
 * or the process-wide environment undo those changes in finally blocks. AppJobToolTests instead
 * builds meshes, textures and transforms by hand on a bare engine and reads one component's fields
 * back.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// The app-wide jobs (start-up, language, analytics, popups, connection ping, memory log), the preview scene and the host bridges.
public class AppJobTests : PlayerTest
{
    /// <summary>
    /// Read again on each call, so WaitFor lambdas see every scene change.
    /// </summary>
    static string SceneName => SceneManager.GetActiveScene().name;
    /// <summary>
    /// Fails the test if the initializer never appears or never reports that it is initialized
    /// within WaitFor's limit.
    /// </summary>
    void Started() => Assert.True(WaitFor(() => AppInitializer.instance != null && AppInitializer.instance.IsInitialized));
    /// <summary>
    /// The old server must be disposed before a new one starts on the same DataPath; serve is
    /// passed straight to Start, and the unloadable-reef test passes false.
    /// </summary>
    void Restart(bool serve = true) { Server?.Dispose(); Server = Player.Program.Start(DataPath, serve); Started(); }

    /// <summary>
    /// Opens a region's map from the preview. For "FL_KEYS000" it waits for scene
    /// "FL_KEYS000_LoaderScene" and a shown reef count, then skips the intro.
    /// </summary>
    void OpenMap(string region)
    {
        Started();
        OpenPreview();
        Do("tap Region_" + region);
        Assert.True(WaitFor(() => SceneName == region + "_LoaderScene" && Screen.Contains("Count: [")));
        Do("tap Skip");
    }

    [Fact]
    public void BundleVersionsAreSeededOnTheFirstLaunchOnly()
    {
        Started();
        // On a first launch the region's minimum version code is seeded as "001".
        Assert.Equal("001", PlayerPrefsDatabase.instance.getAssetBundleMinVersionCode("FL_KEYS000"));
        // A value written after start must survive the restart below, which shows seeding does not
        // overwrite existing entries on later launches.
        PlayerPrefsDatabase.instance.setAssetBundleMinVersionCode("FL_KEYS001", "000");
        Restart();
        Assert.Equal("000", PlayerPrefsDatabase.instance.getAssetBundleMinVersionCode("FL_KEYS001"));
        Assert.True(Logged("--> initializing"));
    }

    [Fact]
    public void LanguageSwitchedInSettingsRelabelsTheScreenAndIsKeptAfterARestart()
    {
        OpenMap("FL_KEYS000");
        Assert.Equal("ft", AppSettings.instance.Localization.UserDistanceUnit.UnitSymbol);
        // Dropdown index 0 selects German, as the German titles asserted next show.
        Do("tap MenuToggle", "tap Settings", "choose LanguageDropdown 0");
        string screen = Screen;
        Assert.Contains("SettingsTitle: Einstellungen", screen);
        Assert.Contains("Title: Tauchplätze", screen);
        // After the restart the login greeting is still German, so the choice was stored and not
        // only applied in memory.
        Restart();
        Assert.Contains("Willkommen! Bitte melde dich an.", Screen);
        OpenMap("EG_HRG000");
        Assert.Equal("m", AppSettings.instance.Localization.UserDistanceUnit.UnitSymbol);
        Assert.NotEqual("", GameObject.Find("SafetyTip").GetComponent<UnityEngine.UI.Text>().text); // English stands in for German
        Do("tap MenuToggle", "tap Settings");
        // The settings dropdown still shows entry 0, Deutsch, after the restart.
        Assert.Contains("LanguageDropdown [dropdown 0 Deutsch]", Screen);
    }

    [Fact]
    public void ScreensCrossLinksAndPurchasesReachEveryAnalyticsBackend()
    {
        OpenMap("FL_KEYS000");
        // Cleared so the assertions below match only hits caused by the following taps.
        GoogleAnalyticsV4.hits.Clear();
        Do("tap MenuToggle", "tap OtherApps", "tap Florida");
        // One cross-link tap must reach all three backends: a screen view and an event hit, a
        // Firebase log line, and a Unity Analytics event carrying the app id.
        Assert.Contains(GoogleAnalyticsV4.hits, h => h.EndsWith("&t=screenview&cd=OtherApps"));
        Assert.True(Logged("Firebase event: crossLink_clicked (AppId=com.cyralix.florida)"));
        Assert.Contains(GoogleAnalyticsV4.hits, h => h.Contains("&ea=CrossLink_Clicked&el=com.cyralix.florida"));
        Assert.Contains(UnityEngine.Analytics.Analytics.Sent, s => s.name == "CrossLink_Clicked" && (string)s.data["AppId"] == "com.cyralix.florida");

        // The dummy store offers a product only when a test adds one; the checkout is logged, the store answers unpaid.
        var product = Product("FL_KEYS001");
        try
        {
            // Starts a checkout for the product added just above.
            PurchaseManager.instance.BuyReef("FL_KEYS001");
            Assert.True(Logged("Firebase event:  (=4.99, =EUR, =Reef, =com.cyralix.florida.fl_keys001)"));
            Assert.Contains("The payment failed.", Screen);
            // What LambdaLogger fires when Purchase-Callback confirms a payment (the billing stand-in never does).
            EventManager.instance.fire("OnTransactionSuccess", new TransactionData { transactionId = "T1", product = new ProductData { productId = product.definition.id, category = "Reef", price = Price.Get(product) } });
        }
        finally { PurchaseManager.StoreController = null; }
        // The success event yields a transaction hit with id T1, affiliation Reef and revenue
        // 4.99, taken from Price.Get on the test product.
        Assert.Contains(GoogleAnalyticsV4.hits, h => h.Contains("&t=transaction&ti=T1&ta=Reef&tr=4.99"));
        Assert.Contains(UnityEngine.Analytics.Analytics.Sent, s => s.kind == "Transaction" && s.name == product.definition.id);

        Do("tap OkButton", "tap MenuToggle", "tap Reeflist/FL_KEYS001_title/Load");
        // Loading a reef from the reef list can take long, so this wait allows 20 seconds.
        Assert.True(WaitFor(() => Logged("Firebase event: screen_enter (=Overview_3d)"), 20f));
        Assert.Contains(GoogleAnalyticsV4.hits, h => h.EndsWith("&t=screenview&cd=Loading"));
    }

    static Product Product(string reef)
    {
        // Priced 4.99 EUR, the values the checkout and transaction assertions expect.
        var p = new Product { definition = new Product.Definition_Dummy { id = PurchaseManager.GetReefProductId(reef) }, availableToPurchase = true,
            metadata = new Product.Metadata_Dummy { isoCurrencyCode = "EUR", localizedPrice = 4.99m } };
        // Called before the product is added, because StoreController is read on the next line;
        // callers set it back to null when done.
        PurchaseManager.instance.InitializePurchasing();
        PurchaseManager.StoreController.products.all.Add(p);
        return p;
    }

    [Fact]
    public void ReefThatCannotBeLoadedShowsAPopupAndEscapeOpensTheExitPopupWhoseYesQuits()
    {
        // The server is started without serving, so the preview reef below cannot be fetched.
        Restart(serve: false);
        OpenPreview();
        Do("tap Reef_EG_HRG001");
        Assert.True(WaitFor(() => Screen.Contains("The reef could not be loaded."), 20f));
        // A failed reef load keeps the app in the preview scene.
        Assert.Equal("preview", SceneName);
        // Escape opens the quit popup. No closes it, so YesButton is gone, and a second Escape
        // followed by Yes requests the quit.
        Do("tap OkButton", "key Escape");
        Assert.Contains("Do you want to quit the app?", Screen);
        Do("tap NoButton");
        Assert.DoesNotContain("YesButton", Screen);
        Do("key Escape", "tap YesButton");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void ConnectionIsPingedOnTheRegionMapAndMemoryIsLoggedInADevelopmentBuild()
    {
        // Nullable, so the wait can tell "not heard yet" apart from a false answer.
        bool? online = null;
        Action<bool> heard = b => online = b;
        // Set before Restart, so the app sees it while it starts.
        Environment.SetEnvironmentVariable("DEVELOPMENT_BUILD", "1");
        try
        {
            Restart();
            // The reef list URL is rewritten to use the host name instead of the numeric loopback
            // address before the region list opens.
            Player.Kit.Set(AppInitializer.instance, "m_reefListUrl", AppInitializer.instance.ReefListUrl.Replace("127.0.0.1", "localhost"));
            EventManager.instance.register("onIsOnlineNetworkStateUpdated", heard);
            RegionMapJobTests.StoreUserAndOpenRegionList(Do);
            Assert.True(WaitFor(() => online != null));
            Assert.True(online);
            var monitor = Object.FindObjectOfType<MemoryMonitor>();
            // Monitoring is stopped before the log is read; the log must begin with MemorySample's
            // header row.
            monitor.StopMonitoring();
            string log = monitor.GetLog();
            Assert.StartsWith(MemorySample.GetHeader(), log);
            Assert.Contains("Log [", log);
        }
        finally { Environment.SetEnvironmentVariable("DEVELOPMENT_BUILD", null); Debug.isDebugBuild = false; EventManager.instance.unregister("onIsOnlineNetworkStateUpdated", heard); }
    }

    [Fact]
    public void RegisteredTransactionIsSentToPurchaseCallbackAndTheUnpaidAnswerIsRead()
    {
        Started();
        var product = Product("FL_KEYS002");
        // The store controller is cleared even if ProcessPurchase throws, because it is static and
        // Product added to it.
        try { PurchaseManager.instance.ProcessPurchase(product, "T2"); }
        finally { PurchaseManager.StoreController = null; }
        Assert.True(WaitFor(() => Logged("Lambda Response Status: ")));
        // The request to Purchase-Callback must carry the transaction id and the 4.99 price as
        // JSON fields.
        Assert.Contains(Log, l => l.StartsWith("Calling lambda 'Purchase-Callback'") && l.Contains("\"transactionId\":\"T2\"") && l.Contains("\"price\":4.99"));
        Assert.Contains(Log, l => l.StartsWith("Lambda Response Status: ") && l.Contains("Error 002: No payment was received for transaction 'T2'"));
        // The answer reports no payment, so no transaction hit for T2 may reach analytics.
        Assert.DoesNotContain(GoogleAnalyticsV4.hits, h => h.Contains("&ti=T2"));
    }

    /// <summary>
    /// The status comes from the error code in the answer body. "Success, but Error 100" gives
    /// TransactionAlreadyExists; an unlisted code such as 999, or a body without any code, gives
    /// None.
    /// </summary>
    [Theory]
    [InlineData("Success: logged", LambdaLogger.PurchaseCallbackResponseStatus.Success)]
    [InlineData("Error 001: wrong event", LambdaLogger.PurchaseCallbackResponseStatus.WrongEventType)]
    [InlineData("Error 002: no payment", LambdaLogger.PurchaseCallbackResponseStatus.InvalidInputData)]
    [InlineData("Success, but Error 100: exists", LambdaLogger.PurchaseCallbackResponseStatus.TransactionAlreadyExists)]
    [InlineData("Error 101:", LambdaLogger.PurchaseCallbackResponseStatus.UnableToQueryDatabase)]
    [InlineData("Error 200:", LambdaLogger.PurchaseCallbackResponseStatus.UnableToInsertTransaction)]
    [InlineData("Error 999: unknown", LambdaLogger.PurchaseCallbackResponseStatus.None)]
    [InlineData("ok", LambdaLogger.PurchaseCallbackResponseStatus.None)]
    public void PurchaseCallbackAnswersAreReadByTheirErrorCode(string body, LambdaLogger.PurchaseCallbackResponseStatus expected)
    {
        Assert.Equal(expected, LambdaLogger.GetStatus(body));
    }

    [Fact]
    public void PreviewAsksAnOutdatedAppToUpdateAndLoadsAFixedReef()
    {
        Started();
        OpenPreview();
        // A bundle version of "000" makes the app count as outdated for the preview reef tapped
        // next.
        Player.Kit.Set(AppInitializer.instance, "m_assetBundleVersion", "000");
        Do("tap Reef_FL_KEYS001");
        Assert.Contains("A new version of the app is available.", Screen);
        Do("tap UpdateButton");
        // The update button opens exactly one URL, the app's Android store address, and then
        // closes the prompt.
        Assert.Equal(new[] { AppInitializer.instance.thisAppUrlAndroid }, Application.OpenedURLs);
        Assert.DoesNotContain("UpdateButton", Screen);
        // Back leaves the preview; after one second the login scene is active.
        Do("tap BackButton", "wait 1");
        Assert.Equal("login", SceneName);
        OpenPreview();

        // Restoring the app's own bundle version removes the update prompt, so the fixed reef
        // loads.
        Player.Kit.Set(AppInitializer.instance, "m_assetBundleVersion", Player.AppWide.BundleVersion);
        Do("tap StaticReef_FL_KEYS002");
        Assert.True(InReef("FL_KEYS002"));
    }

    // The host app sends only for a user that the app has let in: a test's own call stores one, and the app starts again.
    void StoreUserAndRestart()
    {
        // Stores a user with access to two reefs, then starts the server again without waiting for
        // start-up; callers rely on their own following waits.
        StoreUser("31.12.2099", "FL_KEYS001", "EG_HRG001");
        Server.Dispose();
        Server = Player.Program.Start(DataPath);
    }
    /// <summary>
    /// Waits up to 20 seconds until the scene is initialized and its loaded reef has the given id.
    /// </summary>
    bool InReef(string id) => WaitFor(() => SceneInitializer.instance != null && SceneInitializer.instance.isSceneInitialized && ReefInfo.instance.m_reef.id == id, 20f);

    [Fact]
    public void HostAppLoadsAndUnloadsReefsAndSwitchesTheWaterThroughTheIosBridge()
    {
        StoreUserAndRestart();
        Do("send iOS_API LoadReef {\"reefId\":\"FL_KEYS001\"}");
        Assert.True(InReef("FL_KEYS001"));
        Assert.DoesNotContain(Log, l => l.Contains("NullReferenceException"));
        var water = new List<bool>();
        Action<bool> heard = water.Add;
        EventManager.instance.register("OnToggleWater", heard);
        // "maybe" is not a boolean, so only the first command may fire OnToggleWater.
        Do("send iOS_API EnableWater false", "send iOS_API EnableWater maybe");
        EventManager.instance.unregister("OnToggleWater", heard);
        Assert.Equal(new[] { false }, water);
        Do("send iOS_API UnloadReef");
        Assert.True(WaitFor(() => SceneName == "LoaderScene"));
        // Two loads are sent back to back; the later request by id decides the reef that ends up
        // loaded.
        Do("send iOS_API LoadReef {\"reefId\":\"FL_KEYS002\"}", "send iOS_API LoadReefById FL_KEYS003");
        Assert.True(InReef("FL_KEYS003"));

        // The obsolete web bridge, switched to read the reef id from the page's address, loads that reef.
        Assert.Null(Object.FindObjectOfType<WebGL_API>());
        // Set before the component exists, so the page address is already in place when the bridge
        // reads it.
        Application.absoluteURL = "https://example.com/?reef=FL_KEYS002";
        var web = new GameObject("WebGL_API");
        // The object stays inactive while the component is added, so Unity defers Awake until
        // activation and the flag is set before the bridge starts.
        web.SetActive(false);
        web.AddComponent<WebGL_API>().m_loadReefFromUrlParsing = true;
        web.SetActive(true);
        Assert.True(InReef("FL_KEYS002"));
    }

    [Fact]
    public void ThreeSixtyCaptureByKeysWritesItsImages()
    {
        StoreUserAndRestart();
        Do("send iOS_API LoadReefById FL_KEYS001");
        Assert.True(InReef("FL_KEYS001"));
        // Without two waypoints there is no path: play hands the camera straight back.
        Do("key Space", "frames 2");
        // The perspective camera controller is active again two frames after play.
        Assert.True(OverviewReferences.refs.perspectiveCameraController.activeInHierarchy);
        // Two waypoints with a drag between them, then Enter starts the capture.
        Do("key KeypadPlus", "drag 640 360 300 0", "key KeypadPlus", "key KeypadEnter");
        string dir = Path.Combine(DataPath, "threesixty", "FL_KEYS001");
        // The capture must write 60 PNG files for this reef under DataPath within 30 seconds.
        Assert.True(WaitFor(() => Directory.Exists(dir) && Directory.GetFiles(dir, "*.png").Length == 60, 30f));
        var image = new Texture2D(2, 2);
        Assert.True(image.LoadImage(File.ReadAllBytes(Path.Combine(dir, "0.png"))));
        // Each captured image is 800 by 600 pixels.
        Assert.Equal((800, 600), (image.width, image.height));
    }

    [Fact]
    public void SampleHotspotIsPushedReadBackWithItsPhotoAndListedFromThePreviewPanel()
    {
        Started();
        OpenPreview();
        // Hotspot calls need the identity id, so the taps wait for it.
        Assert.True(WaitFor(() => AWS_Util.instance.IdentityId != null));
        Do("tap GetSampleHotspot");
        // Before any push, reading the sample hotspot fails and is logged.
        Assert.True(Logged("Retrieving local Hotspot '' failed"));
        Do("tap PushSampleHotspot");
        Assert.True(WaitFor(() => Logged("Sync Success") && Logged("File uploaded: ")));
        Do("tap GetSampleHotspot");
        var image = Player.Commands.Find("AWS_Tests/Photo").GetComponent<UnityEngine.UI.Image>();
        Assert.True(WaitFor(() => image.sprite != null));
        // The photo read back with the hotspot is 8 pixels wide.
        Assert.Equal(8, image.sprite.texture.width);
        Assert.Contains(Log, l => l.Contains("Title: Sample hotspot"));
        Do("tap ListSampleHotspots");
        Assert.True(WaitFor(() => Logged("Get Hotspots:")));
        // Listing logs a count of zero hotspots even after the push.
        Assert.True(Logged("Received list of Hotspots (0)"));
    }

    [Fact]
    public void S3WaitsEndOnAMissingPhotoAndForAHotspotWithoutPhotos()
    {
        Started();
        var get = new AWS_Loader.S3Request(UserHotspots_Util.PHOTO_BUCKET, "missing.jpg");
        // A request for a missing key must stop waiting and leave Response null.
        Assert.True(WaitFor(() => !get.keepWaiting));
        Assert.Null(get.Response);
        bool loaded = false;
        // With an empty photo list the callback runs at once, so it is asserted without any
        // WaitFor.
        UserHotspots_Util.LoadAllPhotosFromS3(new UserHotspot(AWS_Util.instance.IdentityId) { photos = new string[0] }, () => loaded = true);
        Assert.True(loaded);
    }
}

// The authoring tools on the data their fields take, each on a bare engine as a test adds it.
public class AppJobToolTests : EngineTest
{
    /// <summary>
    /// Sets the parent first and the position after, so x is always a world position, whatever the
    /// parent's transform.
    /// </summary>
    static GameObject Shape(string name, Mesh mesh, Transform parent = null, float x = 0f)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.position = new Vector3(x, 0f, 0f);
        go.AddComponent<MeshFilter>().sharedMesh = mesh;
        go.AddComponent<MeshRenderer>();
        return go;
    }

    // A square in the XZ plane from the origin, UVs over it.
    static Mesh Square(float size)
    {
        // Two triangles over four corners, with upward normals and tangents along +x.
        var m = new Mesh { vertices = new[] { Vector3.zero, new Vector3(size, 0f, 0f), new Vector3(0f, 0f, size), new Vector3(size, 0f, size) } };
        m.uv = new[] { Vector2.zero, Vector2.right, Vector2.up, Vector2.one };
        m.normals = Enumerable.Repeat(Vector3.up, 4).ToArray();
        m.tangents = Enumerable.Repeat(new Vector4(1f, 0f, 0f, 1f), 4).ToArray();
        m.triangles = new[] { 0, 2, 1, 1, 2, 3 };
        return m;
    }

    [Fact]
    public void ObjectDisplacerPlacesPrefabsWhereTheMaskIsClearAndCombinesThem()
    {
        // Clamped, so UVs at the edges read edge pixels instead of wrapping.
        var mask = new Texture2D(8, 8) { name = "Mask", wrapMode = TextureWrapMode.Clamp };
        for (int x = 0; x < 8; x++)
            for (int y = 0; y < 8; y++) mask.SetPixel(x, y, new Color(0f, 0f, 0f, x < 4 ? 0f : 1f));
        var displacer = new GameObject("Displacer").AddComponent<ObjectDisplacer>();
        displacer.displacementTarget = Shape("Seabed", Square(10f)).transform;
        // A second seabed 20 units away, parented to the first, so every result appears twice, 20
        // units apart.
        Shape("Seabed2", Square(10f), displacer.displacementTarget, 20f);
        var rocks = new ObjectDisplacer.DisplaceableObject { displacementMask = mask, displacementMethod = ObjectDisplacer.DisplaceableObject.DisplacementMethodProjection.UV_SPACE,
            density = 0.5f, randomization = 0f, heightOffset = 0f };
        rocks.displacementPrefab.Add(new ObjectDisplacer.DisplaceableObject.DisplacementPrefab(Shape("Rock", Square(1f)), 1f, 1f));
        // A second prefab entry holds no object.
        rocks.displacementPrefab.Add(new ObjectDisplacer.DisplaceableObject.DisplacementPrefab(null, 1f, 1f));
        displacer.displaceableObjects.Add(rocks);

        rocks.displaceObjectsOnMeshes(displacer.displacementTarget, displacer.transform, 0);
        var placed = rocks.displacedWorldObjectInstances.Select(i => i.transform.position.x).Distinct().OrderBy(x => x);
        // Twenty rocks in total, at x = 0 and 2.5 on each seabed, which is inside the clear half
        // of its 10-unit width.
        Assert.Equal(20, rocks.displacedWorldObjectInstances.Count);
        Assert.Equal(new[] { 0f, 2.5f, 20f, 22.5f }, placed);
        rocks.combine();
        var parent = displacer.transform.Find("Mask_0");
        Assert.Equal(1, parent.childCount);
        // Twenty one-square rocks of 4 vertices each combine into a single mesh of 80 vertices.
        Assert.Equal(80, parent.Find("CombinedMesh_0").GetComponent<MeshFilter>().sharedMesh.vertexCount);

        // Spread over the faces, rocks land only where the mask is clear: x under 4.375 on each seabed.
        rocks.displacementMethod = ObjectDisplacer.DisplaceableObject.DisplacementMethodProjection.WORLD_SPACE_POLYGON;
        rocks.density = 0.1f;
        rocks.displaceObjectsOnMeshes(displacer.displacementTarget, displacer.transform, 0);
        Assert.NotEmpty(rocks.displacedWorldObjectInstances);
        // Taking x modulo 20 maps the second seabed onto the first, so one range checks both.
        Assert.All(rocks.displacedWorldObjectInstances, i => Assert.InRange(i.transform.position.x % 20f, 0f, 4.375f));
    }

    [Fact]
    public void PointCloudKeepsEveryHundredthRowAroundTheFirst()
    {
        var go = Shape("PointCloud", null);
        var particles = go.AddComponent<ParticleSystem>();
        string rows = string.Join("\n", Enumerable.Range(0, 1000).Select(i => (500 + i) + "," + (20 + 2 * i) + ",-3,7,1"));
        // Kit.Set returns its target, so the two private fields are set in a chain.
        var cloud = Player.Kit.Set(Player.Kit.Set(go.AddComponent<PointCloudRenderer>(), "m_pointCloud", new TextAsset(rows)), "m_particleSystem", particles);
        cloud.load();
        var mesh = go.GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(MeshTopology.Points, mesh.GetTopology(0));
        // Every hundredth of the 1000 rows is kept, each relative to the first row. Row 100 is
        // (600, 220, -3), and minus (500, 20, -3) that gives (100, 200, 0); the constant third
        // column always becomes 0.
        Assert.Equal(Enumerable.Range(0, 10).Select(k => new Vector3(100f * k, 200f * k, 0f)), mesh.vertices);
        Assert.Equal(mesh.vertices, ((ParticleSystem.Particle[])Player.Kit.Get(cloud, "m_points")).Select(p => p.position));
        Assert.Equal(10, particles.particleCount);

        // Loaded again from a file that ends in a newline, with its mesh shared by another object.
        Shape("Copy", mesh);
        // A trailing newline must add no point: the reload gives the same 10 vertices while
        // another object shares the mesh.
        Player.Kit.Set(cloud, "m_pointCloud", new TextAsset(rows + "\n"));
        cloud.load();
        Assert.Equal(mesh.vertices, go.GetComponent<MeshFilter>().sharedMesh.vertices);
        Assert.Equal(10, mesh.vertexCount);
    }

    [Fact]
    public void GridLodShowsTheLevelForEachCellsDistanceToTheCamera()
    {
        // Tagged as the main camera.
        var camera = new GameObject("Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        // Looks along +x, so the targets at 1, 13, 25 and 45 lie ahead at growing distances.
        camera.transform.rotation = Quaternion.LookRotation(Vector3.right);
        var cube = new Mesh { vertices = new[] { -0.5f * Vector3.one, 0.5f * Vector3.one } };
        cube.RecalculateBounds();
        var targets = new[] { 1f, 13f, 25f, 45f }.Select(x =>
        {
            var t = new GameObject("Target" + x).transform;
            for (int i = 0; i < 3; i++) Shape("LOD" + i, cube, t, x);
            return t;
        }).ToList();
        Player.Kit.Set(new GameObject("GridLOD").AddComponent<GridLOD>(), "m_targets", targets);
        Engine.RunFrames(2);
        // Index of the single enabled child of each target, or -1 if none is enabled; Single
        // throws if more than one is enabled.
        var shown = targets.Select(t => Enumerable.Range(0, 3).Where(i => t.GetChild(i).GetComponent<MeshRenderer>().enabled).DefaultIfEmpty(-1).Single());
        Assert.Equal(new[] { 0, 1, 2, -1 }, shown);
    }

    [Fact]
    public void TextureBakerTakesTheScreenAndItsCamera()
    {
        var go = new GameObject("Baker");
        var camera = go.AddComponent<Camera>();
        var baker = go.AddComponent<TextureBaker>();
        Engine.RunFrames(1);
        // After one frame the baker has taken the screen size and the camera on its own object.
        Assert.Equal((Screen.width, Screen.height, camera), (baker.width, baker.height, baker.cam));
    }
}
