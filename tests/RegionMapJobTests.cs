/*
 * End-to-end tests that drive the region map with tap, drag, scroll and type command lines on the
 * app that PlayerTest runs. After each step they wait on scene names, on-screen text and log
 * lines. Most tests enter the Florida map from the preview scene through OpenFloridaMap; others
 * store a licensed user and open the list of regions. Setting the content server's Delay slows
 * downloads so that loading screens and fallback buttons appear. Restart starts the app again on
 * the same data folder so that saved state can be checked across a start. The offline class reuses
 * the region-list helper with no server.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The region map's jobs 14-22 as a user drives them: map, list, filter menu, side menu, payment, diving, region bundles, tutorial.
public class RegionMapJobTests : PlayerTest
{
    static string SceneName => SceneManager.GetActiveScene().name;
    static UI_ReeflistController List => RegionMapReferences.instance.refs.UI_reeflistController;
    static string Selected => List.currentTargetReef.reefID;
    static float CamX => Camera.main.transform.position.x;
    /// <summary>
    /// A marker is found by name under the Markers object, as the reef id followed by _title.
    /// </summary>
    static Transform Marker(string id) => GameObject.Find("Markers").transform.Find(id + "_title");
    /// <summary>
    /// The list counts as settled once its scroll state has returned to NONE.
    /// </summary>
    static bool Settled() => List.scrollState == UI_ReeflistController.ScrollState.NONE;

    /// <summary>
    /// Waits for start-up, opens the preview scene, taps the Florida region and waits for its
    /// loader scene with three cards. The tutorial prompt is then answered with the given button.
    /// Passing null taps nothing, which the tutorial tests use to see where the tutorial stands
    /// after a restart.
    /// </summary>
    void OpenFloridaMap(string tutorialButton = "Skip")
    {
        Assert.True(WaitFor(() => AppInitializer.instance.IsInitialized));
        OpenPreview();
        Do("tap Region_FL_KEYS000");
        Assert.True(WaitFor(() => SceneName == "FL_KEYS000_LoaderScene" && Screen.Contains("Count: [3]")));
        if (tutorialButton != null) Do("tap " + tutorialButton);
        Assert.True(WaitFor(Settled));
    }

    /// <summary>A user stored by the test's own call (the licence stand-in refuses every login) leads to the list of regions.</summary>
    internal static void StoreUserAndOpenRegionList(Action<string[]> doLines)
    {
        // The stored licence covers FL_KEYS001 and EG_HRG001. Reloading scene 0 then shows the
        // list of regions with two cards.
        StoreUser("31.12.2099", "FL_KEYS001", "EG_HRG001");
        Engine.LoadScene(0);
        Assert.True(WaitFor(() => SceneName == "LoaderScene" && Screen.Contains("Count: [2]")));
        // The lines run through the caller's doLines because Do belongs to each PlayerTest
        // instance. This method is static so that RegionMapOfflineJobTests, a separate instance,
        // can run the same steps.
        doLines(new[] { "tap Skip" });
    }
    void StoreUserAndOpenRegionList() => StoreUserAndOpenRegionList(Do);

    /// <summary>One reef has nothing to scroll: the scrollbar's bar fills its track.</summary>
    static void AssertOneReefBarFillsTheTrack()
    {
        var bar = (RectTransform)List.transform.parent.Find("Scrollbar/Bar");
        Assert.Equal(((RectTransform)bar.parent).rect.height, bar.rect.height);
    }

    void Restart()
    {
        // Start is called again with the same DataPath, so the tutorial tests find the state that
        // was written before the restart.
        Server.Dispose();
        Server = Player.Program.Start(DataPath);
    }

    [Fact]
    public void MapTapSelectsSwipeGlidesToTheNearestReefAndDragPans()
    {
        OpenFloridaMap();
        Assert.Equal("FL_KEYS001", Selected);
        // Tapping a marker selects its reef. The camera then glides until its x is within 2 units
        // of that marker's x.
        Do("tap Markers/FL_KEYS002_title");
        Assert.True(WaitFor(() => Selected == "FL_KEYS002" && Mathf.Abs(CamX - Marker("FL_KEYS002").position.x) < 2f));

        Do("drag 450 150 800 500");
        // The swipe is expected to end in a glide that selects the next reef, FL_KEYS003, and
        // centres the camera on it.
        Assert.True(WaitFor(() => Selected == "FL_KEYS003" && Mathf.Abs(CamX - Marker("FL_KEYS003").position.x) < 2f));

        // Ten moves of 20 px each carry the held finger 200 px left, and camera x must grow by 190
        // to 210. After release the camera glides back to where it started, and the selection is
        // unchanged.
        float x = CamX;
        InputSimulation.BeginTouch(0, new Vector2(800f, 300f));
        for (int i = 1; i <= 10; i++) InputSimulation.MoveTouch(0, new Vector2(800f - 20f * i, 300f));
        Engine.RunFrames(60);
        Assert.InRange(CamX - x, 190f, 210f);
        InputSimulation.EndTouch(0);
        Assert.True(WaitFor(() => Mathf.Abs(CamX - x) < 2f));
        Assert.Equal("FL_KEYS003", Selected);
    }

    [Fact]
    public void ListDragWheelAndTapMoveTheEnlargedCardAndItsMarkerFollows()
    {
        OpenFloridaMap();
        float Height(string id) => List.transform.Find(id + "_title").GetComponent<RectTransform>().rect.height;
        // Dragging the first card by 90 moves the selection to FL_KEYS002. The selected card grows
        // to 140 while the others stay at 70, and only the selected reef's marker shows its
        // selected icon.
        Do("drag Reeflist/FL_KEYS001_title 0 90");
        Assert.True(WaitFor(() => Settled() && Selected == "FL_KEYS002"));
        Assert.Equal(new[] { 70f, 140f, 70f }, new[] { Height("FL_KEYS001"), Height("FL_KEYS002"), Height("FL_KEYS003") });
        Assert.True(List.currentTargetReef.reefMarker.selectedIconGO.activeSelf);
        Assert.False(List.transform.Find("FL_KEYS001_title").GetComponent<UI_ReeflistElement>().reefMarker.selectedIconGO.activeSelf);

        // One wheel step of -1 moves the selection on to FL_KEYS003. Tapping a card then selects
        // that card directly and enlarges it.
        Do("scroll -1");
        Assert.True(WaitFor(() => Settled() && Selected == "FL_KEYS003" && Height("FL_KEYS003") == 140f));
        Do("tap Reeflist/FL_KEYS001_title");
        Assert.True(WaitFor(() => Settled() && Selected == "FL_KEYS001" && Height("FL_KEYS001") == 140f));
        // The camera also follows in y until it is within 2 units of the selected marker.
        Assert.True(WaitFor(() => Mathf.Abs(Camera.main.transform.position.y - Marker("FL_KEYS001").position.y) < 2f));
    }

    [Fact]
    public void FilterMenuNarrowsTheListAndTheMasterSwitchRestoresIt()
    {
        OpenFloridaMap();
        // Wrecks among the attractions leave only FL_KEYS002, and with one card the scrollbar bar
        // fills its track. The master switch FilterActive then turns every filter off, which
        // restores 3 cards.
        Do("tap FilterToggle", "tap Attractions", "tap Wrecks");
        Assert.Contains("Count: [1]", Screen);
        Assert.Equal("FL_KEYS002", Selected);
        AssertOneReefBarFillsTheTrack();
        Do("tap FilterActive");
        Assert.Contains("Count: [3]", Screen);
        // FilterActive is tapped again before the wreck, difficulty and easy taps, which leave 2
        // cards. Key Largo then leaves FL_KEYS003 alone, NotAvailable leaves 0 and Available 1,
        // until the master switch restores all 3.
        Do("tap FilterActive", "tap Wrecks", "tap Difficulty", "tap Easy");
        Assert.Contains("Count: [2]", Screen);
        Do("tap Location", "tap Toggle_Key_Largo");
        Assert.Contains("Count: [1]", Screen);
        Assert.Equal("FL_KEYS003", Selected);
        Do("tap Availability", "tap NotAvailable");
        Assert.Contains("Count: [0]", Screen);
        Do("tap Available");
        Assert.Contains("Count: [1]", Screen);
        Do("tap FilterActive");
        Assert.Contains("Count: [3]", Screen);
    }

    [Fact]
    public void SideMenuSwitchesLanguageOpensLinksFaqAndTermsAndOffersOfflineDownload()
    {
        StoreUserAndOpenRegionList();
        Do("tap MenuToggle", "tap Settings");
        Assert.Equal(ScreenState.Screen.Settings_RM, ScreenState.instance.Current);
        // Dropdown option 0 shows the German title, and option 1 brings back the English texts
        // that the later asserts read.
        Do("choose LanguageDropdown 0");
        Assert.Contains("Title: Regionen", Screen);
        Do("choose LanguageDropdown 1", "tap OtherApps", "tap Florida");
        Assert.Equal(ScreenState.Screen.OtherApps_RM, ScreenState.instance.Current);
        // The cross-link opens exactly one URL and logs an analytics event naming the target app.
        Assert.Equal("http://www.vendor.example/florida", Assert.Single(Application.OpenedURLs));
        Assert.True(Logged("Firebase event: crossLink_clicked (AppId=com.cyralix.florida)"));
        Do("tap MenuToggle");
        Assert.Equal(ScreenState.Screen.RegionMap, ScreenState.instance.Current);
        Do("tap MenuToggle", "tap FAQ");
        Assert.Contains("FAQText: Pick a dive site", Screen);
        Do("tap TermsOfUse");
        Assert.Contains("TermsText: By using Dive Sites you agree", Screen);
        // The terms screen is shown without a RestorePurchases entry.
        Assert.DoesNotContain("RestorePurchases", Screen);
        // Offline download moves to the login scene with a cancel button, and it must store the
        // EG_HRG001 bundle within 20 seconds.
        Do("tap TermsOfUsePanel/Close", "tap DownloadOffline");
        Assert.True(WaitFor(() => SceneName == "login" && Screen.Contains("CancelButton")));
        Assert.True(WaitFor(() => LocalDataManager.isLocalReefBundleAvailable("EG_HRG001"), 20f));
    }

    [Fact]
    public void ReefIdLoaderIsSwitchedOffAndAnUnknownIdComesBackToTheMap()
    {
        StoreUserAndOpenRegionList();
        Assert.DoesNotContain("ReefIdInput", Screen);
        GameObject.Find("UI").transform.Find("Provisional").gameObject.SetActive(true); // a debug entry: the test switches it on
        Do("type ReefIdInput FL_KEYS999", "tap LoadById");
        // An unknown id fails to load and returns to the list of regions with an error text; 15
        // seconds are allowed.
        Assert.True(WaitFor(() => SceneName == "LoaderScene" && Screen.Contains("The reef could not be loaded."), 15f));
    }

    [Fact]
    public void NoReefNeedsActivationAndTheDummyStoreOffersNothingToBuy()
    {
        OpenFloridaMap();
        Assert.DoesNotContain("Activate", Screen);
        Assert.DoesNotContain("Buy", Screen);
        // What an Activate button or a Buy marker would do, if a reef were unavailable.
        List.currentTargetReef.activateReefSimple();
        // Two frames let the message appear, and no payment text comes with it.
        Engine.RunFrames(2);
        Assert.Contains("This reef cannot be bought at the moment.", Screen);
        Assert.DoesNotContain("PaymentText", Screen);
    }

    [Fact]
    public void DiveFromACardCanBeAbortedAndFromAMarkerContinuesWithTheLocalCopy()
    {
        OpenFloridaMap();
        // A two-second server delay keeps the loading screen up long enough to show the safety tip
        // and the abort button.
        Server.Delay = TimeSpan.FromSeconds(2);
        Do("tap Reeflist/FL_KEYS001_title/Load");
        Assert.True(WaitFor(() => SceneName == "ReefScene"));
        string screen = Screen;
        Assert.Contains("SafetyTip: ", screen);
        Assert.Contains("AbortButton", screen);
        Do("tap AbortButton");
        // Aborting returns to the Florida map with all three cards.
        Assert.True(WaitFor(() => SceneName == "FL_KEYS000_LoaderScene" && Screen.Contains("Count: [3]"), 15f));

        Do("wait 2", "tap Markers/FL_KEYS001_title/Dive"); // once the camera has reached the reef, the marker holds still
        // The delay is still set, so this load offers ContinueWithLocalButton, and tapping it
        // opens the overview from the local copy.
        Assert.True(WaitFor(() => SceneName == "ReefScene" && Screen.Contains("ContinueWithLocalButton")));
        Do("tap ContinueWithLocalButton");
        Assert.True(WaitFor(() => Logged("Initializing Overview. Reef: FL_KEYS001") && !Screen.Contains("SafetyTip"), 15f));
    }

    [Fact]
    public void RegionCardLoadsTheServedBundleAndLaterTheLocalCopy()
    {
        StoreUserAndOpenRegionList();
        Do("tap Reeflist/EG_HRG000_title/Load");
        Assert.True(WaitFor(() => SceneName == "EG_HRG000_LoaderScene" && Screen.Contains("Count: [1]")));
        // Loading the card stores the region's bundle at its local path. The region holds one
        // card, so the bar fills the track.
        Assert.True(File.Exists(LocalDataManager.getLocalRegionSceneBundlePath("EG_HRG000")));
        AssertOneReefBarFillsTheTrack();
        Do("tap Reeflist/EG_HRG001_title/Info");
        Assert.Contains("MaxDepth: 30 m", Screen);
        Do("tap CloseInfo", "tap Back");
        Assert.True(WaitFor(() => SceneName == "LoaderScene" && Screen.Contains("Count: [2]")));

        // With a three-second delay a Continue button appears. Continue must open the region
        // within 2 seconds from the local bundle, as the fallback log line confirms.
        Server.Delay = TimeSpan.FromSeconds(3);
        Do("tap Reeflist/EG_HRG000_title/Load");
        Assert.True(WaitFor(() => Screen.Contains("Continue [button]")));
        Do("tap Continue");
        Assert.True(WaitFor(() => SceneName == "EG_HRG000_LoaderScene", 2f));
        Assert.True(Logged("Fallback to local reef bundle!"));
        Server.Delay = TimeSpan.Zero;
        // With no delay, after Back and a half-second wait, the next load logs that the local
        // bundle is used because it is the newest.
        Do("tap Back", "wait 0.5", "tap Reeflist/EG_HRG000_title/Load");
        Assert.True(WaitFor(() => SceneName == "EG_HRG000_LoaderScene" && Logged("using local bundle because it is the newest")));
    }

    [Fact]
    public void TutorialRunsThroughOverviewAndMapStepsAndResumesAfterARestart()
    {
        // Answering OK starts the tutorial on the map. After Restart, opening the map with null
        // taps nothing, and the tutorial continues at the dive step, which shows that the step was
        // saved.
        OpenFloridaMap("OK");
        Assert.Contains("Tap Dive to look at the first dive site.", Screen);
        Restart();
        OpenFloridaMap(null);
        Do("tap Load(Clone)");
        Assert.True(WaitFor(() => SceneName == "ReefScene" && Screen.Contains("This is the 3D view")));
        // The 3D steps are answered only once the reef scene reports that it is initialised.
        Assert.True(WaitFor(() => SceneInitializer.instance.isSceneInitialized));
        foreach (string next in new[] { "Drag to turn", "Switch between water" })
        {
            Do("tap OK");
            Assert.True(WaitFor(() => Screen.Contains(next)));
        }
        Do("tap Skip");
        Assert.True(WaitFor(() => Screen.Contains("Go back to the map")));
        Do("tap BackButton");
        // Back on the map, the list step and then the map step each move on once the user does the
        // drag that step asks for.
        Assert.True(WaitFor(() => SceneName == "FL_KEYS000_LoaderScene" && Screen.Contains("Drag the list")));
        Do("drag Reeflist/FL_KEYS001_title 0 90");
        Assert.True(WaitFor(() => Screen.Contains("Drag the map")));
        Do("drag 1000 300 -300 0");
        Assert.True(WaitFor(() => Screen.Contains("information on the dive site") && Settled()));
        // Two frames let the info arrow take its place; it must sit within 0.5 units of the first
        // available card's info button.
        Engine.RunFrames(2);
        var arrow = GameObject.Find("Introduction").transform.Find("REEF_INFO_FUNCTIONALITY/Info(Clone)/Arrow");
        Assert.True((List.getFirstAvailableReeflistElement().reefInfoButton.position - arrow.position).magnitude < 0.5f);
        Do("tap OK");
        Assert.Contains("Have fun exploring!", Screen);
        Do("tap OK");
        // After the last OK, a restart finds the saved state END and no tutorial button on screen.
        Restart();
        OpenFloridaMap(null);
        Assert.Equal(IntroductionState.Flags.END, PlayerPrefsDatabase.instance.getCurrentIntroductionState());
        Assert.DoesNotContain("OK [button]", Screen);
    }

    [Fact]
    public void DiveModeIntroShowsUntilConfirmed()
    {
        OpenFloridaMap();
        Do("tap Reeflist/FL_KEYS001_title/Load");
        // The overview must be initialised and show its Divemode button before the tutorial is
        // skipped and dive mode is entered.
        Assert.True(WaitFor(() => Logged("Initializing Overview") && Screen.Contains("Divemode [button]")));
        Do("tap Skip", "tap Divemode");
        Assert.Contains("MovementControl: Move", Screen);
        Do("tap DivemodeIntro/Box/OK");
        Assert.DoesNotContain("MovementControl", Screen);
        // Confirming the intro hides the movement hint and saves the intro state as 1.
        Assert.Equal(1, PlayerPrefsDatabase.instance.getCurrentDivemodeIntroState());
    }

    /// <summary>
    /// Each row saves a tutorial step, restarts so the app reads that step at start, and checks the
    /// step the map resumes with. OVERVIEW_SHADER falls back to IDLE_REGIONMAP with no prompt.
    /// OVERVIEW_END moves on to the list step and shows Drag the list. REEF_INFO_FUNCTIONALITY ends
    /// the tutorial.
    /// </summary>
    [Theory]
    [InlineData(IntroductionState.Flags.OVERVIEW_SHADER, IntroductionState.Flags.IDLE_REGIONMAP, null)]
    [InlineData(IntroductionState.Flags.OVERVIEW_END, IntroductionState.Flags.REEFLIST_FUNCTIONALITY, "Drag the list")]
    [InlineData(IntroductionState.Flags.REEF_INFO_FUNCTIONALITY, IntroductionState.Flags.END, null)]
    public void SavedTutorialStepIsResumedOnTheMap(IntroductionState.Flags saved, IntroductionState.Flags resumed, string shown)
    {
        Assert.True(WaitFor(() => AppInitializer.instance.IsInitialized));
        PlayerPrefsDatabase.instance.updateIntroductionState(saved);
        Restart();
        OpenFloridaMap(null);
        Assert.Equal(resumed, PlayerPrefsDatabase.instance.getCurrentIntroductionState());
        Assert.Equal(shown != null, Screen.Contains("OK [button]"));
        if (shown != null) Assert.Contains(shown, Screen);
    }
}

// Without the content server: a region bundle shipped in StreamingAssets loads, one missing everywhere leaves the list of regions.
public class RegionMapOfflineJobTests : PlayerTest
{
    /// <summary>
    /// Passing false starts the app without the content server.
    /// </summary>
    public RegionMapOfflineJobTests() : base(false) { }

    [Fact]
    public void ShippedRegionBundleLoadsAndAMissingOneStaysOnTheList()
    {
        RegionMapJobTests.StoreUserAndOpenRegionList(Do);
        Do("tap Reeflist/EG_HRG000_title/Load");
        // With no server and no shipped copy, EG_HRG000 fails: the failure is logged, the list of
        // regions stays active and the loading canvas is not left enabled.
        Assert.True(WaitFor(() => Logged("Couldnt load region scene EG_HRG000")));
        Assert.Equal("LoaderScene", SceneManager.GetActiveScene().name);
        Assert.False(RegionMapReferences.instance.refs.UI_loadingScreenCanvas.enabled);
        Do("tap Reeflist/FL_KEYS000_title/Load");
        // FL_KEYS000 loads from its shipped copy, which shows one card here against the three that
        // the served bundle shows.
        Assert.True(WaitFor(() => SceneManager.GetActiveScene().name == "FL_KEYS000_LoaderScene" && Screen.Contains("Count: [1]")));
    }
}
