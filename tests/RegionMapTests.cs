/*
 * Tests of the Florida region map opened from the preview scene. They check which cards and
 * markers appear and in what order, how reef texts fall back across languages, and the search
 * field and info panel. OpenFloridaMap waits for start-up, taps the region, waits for the region's
 * loader scene with three cards and skips the tutorial prompt without waiting for the list to
 * settle.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The region map of a region loaded from its bundle, entered from the preview scene as a user does.
public class RegionMapTests : PlayerTest
{
    static string SceneName => SceneManager.GetActiveScene().name;

    void OpenFloridaMap()
    {
        Assert.True(WaitFor(() => AppInitializer.instance.IsInitialized));
        OpenPreview();
        Do("tap Region_FL_KEYS000");
        Assert.True(WaitFor(() => SceneName == "FL_KEYS000_LoaderScene" && Screen.Contains("Count: [3]")));
        Do("tap Skip");
    }

    [Fact]
    public void ReefListHoldsTheRegionsReefsWithMarkersPlacedByGps()
    {
        OpenFloridaMap();
        Assert.DoesNotContain("EG_HRG", Screen);
        var cardsTopDown = UnityEngine.Object.FindObjectsOfType<UI_ReeflistElement>().OrderByDescending(c => c.transform.position.y).Select(c => c.reefID);
        Assert.Equal(new[] { "FL_KEYS001", "FL_KEYS002", "FL_KEYS003" }, cardsTopDown);
        // Markers come out reversed against the cards, with FL_KEYS003 furthest west, so their x
        // follows the reefs' positions and not the list order. The first 10 characters of a marker
        // name are the reef id without its _title suffix.
        var markersWestToEast = UnityEngine.Object.FindObjectsOfType<UI_ReefMarker>().OrderBy(m => m.transform.position.x).Select(m => m.name.Substring(0, 10));
        Assert.Equal(new[] { "FL_KEYS003", "FL_KEYS002", "FL_KEYS001" }, markersWestToEast);
    }

    // A language the app does not offer stands in for English only where no English entry is; a single region keeps its own comma.
    [Fact]
    public void AnUnofferedLanguageBesideEnglishKeepsTheReefsTexts()
    {
        Assert.True(WaitFor(() => AppInitializer.instance.IsInitialized));
        // The loaded reef data is changed before the map opens, so the texts the map sets up come
        // from the changed entries: a French entry first and a region list of one item.
        var reef = ReefLoader.instance.ReefList.Get("FL_KEYS002");
        reef.languages[0].region = new[] { "Florida Keys, USA" };
        reef.languages.Insert(0, new Reef.LanguageContent { code = "fr", title = "Épave de l'ancre" });
        reef.hotspots[0].languages.Insert(0, new ReefList.LanguageItem { code = "fr", title = "Proue" });
        OpenFloridaMap();
        // The title stays English although French comes first, and German keeps its own entry. The
        // hotspot keeps its English title, and the single region is wrapped in bold with its comma
        // intact.
        Assert.Contains("Anchor Wreck", Screen);
        Assert.Equal("Ankerwrack", LocalizationManager.instance.GetTranslation(SystemLanguage.German, "FL_KEYS002_title"));
        Assert.Equal("Bow", LocalizationManager.instance.GetTranslation(SystemLanguage.English, "FL_KEYS002_hotspot_0_title"));
        Assert.Equal("<b>Florida Keys, USA</b>", LocalizationManager.instance.GetTranslation(SystemLanguage.English, "FL_KEYS002_region"));
    }

    [Fact]
    public void SearchNarrowsTheListAndClearingRestoresIt()
    {
        OpenFloridaMap();
        // Typing wreck leaves one card, a string that matches nothing leaves none, and clearing
        // the field brings back all three.
        Do("type SearchField wreck");
        Assert.True(WaitFor(() => Screen.Contains("Count: [1]")));
        Do("type SearchField xyz");
        Assert.True(WaitFor(() => Screen.Contains("Count: [0]")));
        Do("tap ClearSearch");
        Assert.True(WaitFor(() => Screen.Contains("Count: [3]")));
    }

    [Fact]
    public void InfoPanelShowsTheSelectedReefAndClosesAgain()
    {
        OpenFloridaMap();
        Do("tap Reeflist/FL_KEYS002_title/Info", "wait 0.5");
        string screen = Screen;
        Assert.Contains("Anchor Wreck", screen);
        Assert.Contains("MaxDepth: 86 ft", screen);
        Do("tap CloseInfo");
        // The panel counts as closed once the Back button shows again and the depth line is gone.
        Assert.True(WaitFor(() => Screen.Contains("Back [button]") && !Screen.Contains("MaxDepth")));
    }
}
