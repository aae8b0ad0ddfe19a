/*
 * Login-scene tests in two classes. Each test stores a user with StoreUser, reloads the first
 * scene and follows where the app goes, checking scene names, screen text, log lines and local
 * storage. LoginJobTests runs two frames after the reload, while LoginRegionTests relies only on
 * each test's own WaitFor. Several tests show that a refused server answer leaves both the stored
 * user and the current scene in place.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The login scene's jobs with a stored user: a test's own call stores it, as the app does after a login the stand-in refuses.
public class LoginJobTests : PlayerTest
{
    /// <summary>
    /// The two frames give the reloaded login scene time to read the stored user before the test
    /// inspects it.
    /// </summary>
    void StoreUserAndRestart(string expires, params string[] reefs)
    {
        StoreUser(expires, reefs);
        Engine.LoadScene(0);
        Engine.RunFrames(2);
    }

    static string SceneName => SceneManager.GetActiveScene().name;

    [Fact]
    public void ExpiredUserSeesTheExpiredPanelAndARefusedUnregisterKeepsItLocked()
    {
        StoreUserAndRestart("01.01.2001", "FL_KEYS001");
        Assert.Contains("Your licence has expired", Screen);
        Do("tap UnregisterButton");
        // The server refuses to unregister the user, and the answer names the user.
        Assert.True(WaitFor(() => Screen.Contains("NO LICENCE IS ACTIVATED FOR 'DIVER'")));
        Do("tap OkButton", "wait 1");
        // After the refusal the app stays on login with the expired panel, still locked.
        Assert.Equal("login", SceneName);
        Assert.Contains("Your licence has expired", Screen);
    }

    [Fact]
    public void ValidUserIsRecheckedAndGoesOnWithStoredRightsToTheRegionMap()
    {
        StoreUserAndRestart("31.12.2099", "FL_KEYS001", "EG_HRG001");
        Assert.True(WaitFor(() => SceneName == "LoaderScene"));
        // A valid stored user is checked again with the server, and the stored reef rights are
        // kept in their order.
        Assert.True(Logged("Calling lambda 'GetUserAccessRights'"));
        Assert.Equal(new[] { "FL_KEYS001", "EG_HRG001" }, PlayerPrefsDatabase.instance.getUser().accessible_reefs);
    }

    [Fact]
    public void ForgottenPasswordIsRequestedAndAnsweredUnknownUser()
    {
        // The wait's result is not asserted; the taps that follow fail on their own if the scene
        // is not ready.
        WaitFor(() => AppInitializer.instance.IsInitialized);
        Do("tap ForgotPasswordButton", "type RequestUsername diver", "type RequestEmail diver@example.org", "tap RequestPasswordButton");
        Assert.True(WaitFor(() => Screen.Contains("UNKNOWN USER: 'DIVER'")));
        Do("tap OkButton", "tap BackButton");
        Assert.Contains("LoginButton", Screen);
    }

    [Fact]
    public void SupportMailIsOpenWithoutLoginAndNeitherThePreviewButtonNorTheHostGetsPastIt()
    {
        WaitFor(() => AppInitializer.instance.IsInitialized);
        Do("tap SupportButton");
        Assert.StartsWith("mailto:support@", Assert.Single(Application.OpenedURLs));
        // Without a login, neither the preview button nor a host UnloadReef leaves the login
        // scene.
        Do("tap PreviewButton", "send iOS_API UnloadReef", "wait 1");
        Assert.Equal("login", SceneName);
    }

    [Fact]
    public void DownloadAllStoresTheAccessibleReefsAndMovesTheBars()
    {
        StoreUserAndRestart("31.12.2099", "FL_KEYS001", "FL_KEYS002");
        UI_LoginScreen.DOWNLOAD_ALL_CONTENT_INSTANTLY();
        Assert.True(WaitFor(() => Log.Contains("all thumbnails created"), 20f));
        Assert.True(LocalDataManager.isLocalReefBundleAvailable("FL_KEYS002"));
        Assert.True(LocalDataManager.isLocalReefInfoAvailable("FL_KEYS001"));
        Assert.False(LocalDataManager.isLocalReefBundleAvailable("EG_HRG001"));
        // Once every download is done, the bundle progress slider stands at 1.
        Assert.Equal(1f, ((UnityEngine.UI.Slider)Kit(typeof(UI_LoginScreen), "m_bundlesProgressSlider")).value);
    }

    [Fact]
    public void CancelStopsDownloadAllAndGoesOn()
    {
        StoreUserAndRestart("31.12.2099", "FL_KEYS001", "FL_KEYS002", "FL_KEYS003", "EG_HRG001", "EG_HRG002");
        Assert.True(WaitFor(() => SceneName == "LoaderScene"));
        Do("tap Skip");
        // Each server answer is delayed by 0.3 seconds, so the cancel lands while downloads are
        // still running.
        Server.Delay = TimeSpan.FromSeconds(0.3);
        UI_LoginScreen.DOWNLOAD_ALL_CONTENT_INSTANTLY();
        // Waits until the login state has been logged as OK twice before cancelling.
        Assert.True(WaitFor(() => Log.Count(l => l == "LoginState: LOGGED_IN_OK") == 2));
        Do("tap CancelButton");
        Assert.True(WaitFor(() => SceneName == "LoaderScene"));
        // The last accessible reef was never stored.
        Assert.False(LocalDataManager.isLocalReefBundleAvailable("EG_HRG002"));
    }

    [Fact]
    public void CancelWhileThumbnailsAreMadeEndsTheDownload()
    {
        StoreUserAndRestart("31.12.2099", "FL_KEYS001", "FL_KEYS002");
        UI_LoginScreen.DOWNLOAD_ALL_CONTENT_INSTANTLY();
        // While a local picture is read for its thumbnail, the Cancel button's handler runs (a tap would take frames).
        Assert.True(WaitFor(() => WWW_Helper.wwwHelperMonos.Any(h => (Player.Kit.Get(h, "m_www") as WWW)?.url.Contains("/pictures/") == true), 20f));
        // Calls the Cancel handler directly while the picture request is still open.
        UnityEngine.Object.FindObjectOfType<UI_LoginScreen>().cancelAllDownloads();
        Assert.True(WaitFor(() => Log.Contains("all thumbnails created")));
    }

    /// <summary>
    /// Reads a private field from the first live object of the given type.
    /// </summary>
    static object Kit(Type t, string field) => Player.Kit.Get(UnityEngine.Object.FindObjectOfType(t), field);
}

public class LoginRegionTests : PlayerTest
{
    static string SceneName => SceneManager.GetActiveScene().name;

    /// <summary>
    /// Unlike the helper in LoginJobTests, no frames are run after the reload.
    /// </summary>
    void StoreUserAndRestart(params string[] reefs)
    {
        StoreUser("31.12.2099", reefs);
        Engine.LoadScene(0);
    }

    [Fact]
    public void UserOfOneRegionGoesStraightToItsRegionScene()
    {
        StoreUserAndRestart("FL_KEYS001", "FL_KEYS003");
        // Both stored reefs belong to one region, so login skips the region map, opens that
        // region's scene showing two reefs, and sets the instant-load flag.
        Assert.True(WaitFor(() => SceneName == "FL_KEYS000_LoaderScene" && Screen.Contains("Count: [2]")));
        Assert.True(AppInfo.instance.is_specific_region_loaded_instantly);
    }

    [Fact]
    public void RegionThatCannotBeLoadedOffersARetry()
    {
        StoreUserAndRestart("EG_HRG002");
        // The server goes down right after the reload, so the region load fails.
        Server.Dispose();
        Assert.True(WaitFor(() => Screen.Contains("The region could not be loaded")));
        Do("tap RetryButton");
        // Retry is logged and takes the app back to the login scene.
        Assert.True(WaitFor(() => Logged("Retry") && SceneName == "login"));
    }

    [Fact]
    public void RefusedUnregisterOfAValidUserGoesBackToTheRegion()
    {
        StoreUserAndRestart("FL_KEYS001");
        Assert.True(WaitFor(() => SceneName == "FL_KEYS000_LoaderScene"));
        Do("tap Skip", "tap MenuToggle", "tap UnregisterDevice");
        // Unregistering from the region menu goes to login and shows the refusal; OK returns to
        // the region and the stored user remains.
        Assert.True(WaitFor(() => SceneName == "login" && Screen.Contains("NO LICENCE IS ACTIVATED FOR 'DIVER'")));
        Do("tap OkButton");
        Assert.True(WaitFor(() => SceneName == "FL_KEYS000_LoaderScene"));
        Assert.NotNull(PlayerPrefsDatabase.instance.getUser());
    }
}
