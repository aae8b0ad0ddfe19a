/*
 * Unit tests of naming rules and small helpers: reef and region ids, store product ids, link and
 * pattern filling, unit conversion, the two singleton base classes, deletion of a reef's local
 * bundles and UI_RelativePosition placement. Classes that derive from EngineTest run against the
 * engine and its data folder; the others call static helpers directly.
 */
using UnityEngine;
using Xunit;

public class ConventionTests
{
    [Fact]
    public void ReefIdsAndRegionsFollowTheConvention()
    {
        // A reef id is found inside a longer name, and its region is the part before the
        // underscore. FL_AB001, with two letters where FL_ABCD001 has four, is rejected, and null
        // input gives false or null without throwing.
        Assert.True(Convention.MatchReefId("model_FL_ABCD001_mr002", out string reef, out string region));
        Assert.Equal(("FL_ABCD001", "FL"), (reef, region));
        Assert.False(Convention.IsReefId("FL_AB001"));
        Assert.False(Convention.IsReefId(null));
        Assert.Null(Convention.GetReefId(null));
        Assert.Equal("FL", Convention.GetRegionId("FL_KEYS012"));
        Assert.Equal("FL_ABCD001", Convention.GetReefIdFromProductId("com.example.ar.FL_ABCD001"));
    }

    [Fact]
    public void ReefProductIdsRoundTripUpperCase()
    {
        // Product ids carry the reef id in lower case, and the reverse lookup returns it in upper
        // case. Text that is not a reef id, or a product id of another app, gives null.
        string productId = PurchaseManager.GetReefProductId("FL_ABCD001");
        Assert.Equal("com.cyralix.florida.fl_abcd001", productId);
        Assert.Equal("FL_ABCD001", PurchaseManager.GetReefIdFromProductId(productId));
        Assert.Null(PurchaseManager.GetReefProductId("not a reef"));
        Assert.Null(PurchaseManager.GetReefIdFromProductId("org.other.app"));
    }
}

public class LinkPatternTests
{
    [Fact]
    public void BundleLinkPadsVersionAndFillsRegion()
    {
        // The version 7 is padded to 007, and the region FL is taken from the reef id.
        string link = ReefBundleLinkPattern.Apply("<domain>/<pfshort>/<regionId>/<reefId>_v<version>.bundle", "http://host", "and", "FL_ABCD001", "7");
        Assert.Equal("http://host/and/FL/FL_ABCD001_v007.bundle", link);
    }

    [Fact]
    public void PatternWidthAndSpacesAreApplied()
    {
        var p = new Dictionary<string, string> { { "a", "7" }, { "b", "two words" }, { "c", null } };
        // <a2> pads 7 to width 2 and the space in two words becomes an underscore. A null value
        // leaves <c> as it is, and a null pattern returns null.
        Assert.Equal("07-two_words-<c>", PatternFormatter.ApplyParametersToPattern("<a2>-<b>-<c>", p));
        Assert.Null(PatternFormatter.ApplyParametersToPattern(null, p));
    }
}

public class UnitTests
{
    [Fact]
    public void KnotsShowMoreThanMetersPerSecond()
    {
        var knots = UnitUtil.SpeedUnit.GetKnotsUnit();
        Assert.Equal(1.94f, knots.FromSiUnits(1f), 2);
        Assert.Equal(1f, knots.ToSiUnits(1.943844f), 3);
    }

    [Fact]
    public void DistanceAndTemperatureConvertThroughSi()
    {
        var feet = UnitUtil.DistanceUnit.GetFootUnit();
        var meters = UnitUtil.DistanceUnit.GetMeterUnit();
        // 10 m is about 32.81 ft, yet exactly 33 is expected, so the converted value comes back
        // rounded.
        Assert.Equal(33f, UnitUtil.ConvertUnit(meters, feet, 10f));
        // The SI unit of temperature is kelvin, so 373.15 K is 212 °F.
        Assert.Equal(212f, UnitUtil.TemperatureUnit.GetFahrenheitUnit().FromSiUnits(373.15f), 3);
        // Type.None gives the metre unit.
        Assert.Equal("m", UnitUtil.DistanceUnit.GetUnit(UnitUtil.DistanceUnit.Type.None).UnitSymbol);
    }
}

public class SingletonTests : EngineTest
{
    class Probe : MonoBehaviour { }

    [Fact]
    public void DuplicateSingletonsGiveNoInstance()
    {
        // With one Probe in the scene, it is found as the instance. After the instance is cleared,
        // a second Probe makes two, and then no instance is given.
        new GameObject("a").AddComponent<Probe>();
        Assert.NotNull(SingletonBehaviour<Probe>.instance);
        SingletonBehaviour<Probe>.instance = null;
        new GameObject("b").AddComponent<Probe>();
        Assert.Null(SingletonBehaviour<Probe>.instance);
    }

    [Fact]
    public void SecondDontDestroyInstanceDestroysItself()
    {
        var first = new GameObject("first").AddComponent<Probe>();
        var second = new GameObject("second").AddComponent<Probe>();
        // init accepts the first object and rejects the second, which is destroyed by the next
        // frame. The first object calling init again is still accepted.
        Assert.True(SingletonBehaviour_DontDestroy<Probe>.init(first));
        Assert.False(SingletonBehaviour_DontDestroy<Probe>.init(second));
        Engine.RunFrames(1);
        Assert.True(second == null);
        Assert.True(SingletonBehaviour_DontDestroy<Probe>.init(first));
    }
}

public class LocalDataTests : EngineTest
{
    [Fact]
    public void DeletingAReefsBundlesKeepsThoseOfAReefWhoseIdBeginsWithIt()
    {
        string dir = Path.Combine(DataPath, "reef_bundle");
        Directory.CreateDirectory(dir);
        // FL_KEYS0012 begins with FL_KEYS001, so deleting the shorter id's bundle and its .etag
        // must leave that file alone.
        foreach (string file in new[] { "FL_KEYS001_001.bundle", "FL_KEYS001_002.bundle.etag", "FL_KEYS0012_001.bundle" })
            File.WriteAllText(Path.Combine(dir, file), "");
        LocalDataManager.deleteReefAssetBundle("FL_KEYS001");
        Assert.Equal(new[] { "FL_KEYS0012_001.bundle" }, Directory.GetFiles(dir).Select(Path.GetFileName));
    }
}

public class RelativePositionTests : EngineTest
{
    static RectTransform Rect(Transform parent, Vector2 size, Vector2 pivot)
    {
        var rt = new GameObject("rect", typeof(RectTransform)).GetComponent<RectTransform>();
        // Passing false keeps the rect's local position and scale instead of changing them to hold
        // its world placement.
        rt.SetParent(parent, false);
        (rt.sizeDelta, rt.pivot) = (size, pivot);
        return rt;
    }

    [Fact]
    public void LeftAndTopPlaceTheRectBesideTheTargetInCanvasUnits()
    {
        var canvas = new GameObject("canvas", typeof(RectTransform)).AddComponent<Canvas>();
        canvas.scaleFactor = 2f;
        // The target's pivot (1, 1) makes its position its top-right corner. The own rect's pivot
        // (0, 0), set next, makes its position its bottom-left corner.
        var target = Rect(canvas.transform, new Vector2(100f, 50f), Vector2.one);
        target.position = new Vector3(640f, 360f, 0f);
        var own = Rect(canvas.transform, new Vector2(40f, 20f), Vector2.zero);
        var rel = own.gameObject.AddComponent<UI_RelativePosition>();
        (rel.anchorHorizontal, rel.anchorVertical, rel.relativeAnchorTarget) = (UI_RelativePosition.AnchorHorizontal.LEFT, UI_RelativePosition.AnchorVertical.TOP, target);
        // One frame lets the component run and move the rect.
        Engine.RunFrames(1);
        // Its right edge (x + 40 * 2) on the target's left edge (640 - 100 * 2), its bottom on the target's top (360).
        Assert.Equal(new Vector2(360f, 360f), (Vector2)own.position);
    }
}
