/*
 * Tests for the event hub, for the choice a reef card makes from bundle versions, for coordinate
 * text and bearings, and for two math helpers. The event tests share the single
 * EventManager.instance, so each test removes the listeners it added before asserting and leaves
 * nothing behind for the next test.
 */
using UnityEngine;
using Xunit;
using State = UI_ReeflistElement.LocalReefVersionState;

public class EventManagerTests
{
    [Fact]
    public void EnumAndStringNamesReachTheSameListeners()
    {
        int plain = 0, typed = 0;
        Action a = () => plain++;
        Action<int> b = v => typed += v;
        EventManager.instance.register(EventManager.GameEvent.OnReefInfoInitialized, a);
        EventManager.instance.register<int>("OnReefInfoInitialized", b);
        // The enum fire carries 5 and the string fire carries nothing. The expected (2, 5) means
        // the argument-less listener runs on both fires, while the int listener runs only on the
        // fire that carries an int.
        EventManager.instance.fire(EventManager.GameEvent.OnReefInfoInitialized, 5);
        EventManager.instance.fire("OnReefInfoInitialized");
        EventManager.instance.unregister(EventManager.GameEvent.OnReefInfoInitialized, a);
        EventManager.instance.unregister<int>("OnReefInfoInitialized", b);
        Assert.Equal((2, 5), (plain, typed));
    }

    [Fact]
    public void HandlerMayUnregisterItselfWhileTheEventFires()
    {
        var calls = new List<string>();
        Action first = null;
        // The handler removes itself during the first fire, so the second fire reaches only
        // second, which gives first, second, second.
        first = () => { calls.Add("first"); EventManager.instance.unregister("SelfRemoving", first); };
        Action second = () => calls.Add("second");
        EventManager.instance.register("SelfRemoving", first);
        EventManager.instance.register("SelfRemoving", second);
        EventManager.instance.fire("SelfRemoving");
        EventManager.instance.fire("SelfRemoving");
        EventManager.instance.unregister("SelfRemoving", second);
        // Removing a listener that was never added, or firing an event that has no listeners, must
        // pass without throwing.
        EventManager.instance.unregister("NeverRegistered", second);
        EventManager.instance.fire("NobodyListens");
        Assert.Equal(new[] { "first", "second", "second" }, calls);
    }

    [Fact]
    public void TypedListenerIsSkippedByArgumentOfAnotherType()
    {
        int hits = 0;
        Action<string> s = _ => hits++;
        EventManager.instance.register<string>("Typed", s);
        // Of the three fires, only the one carrying a string reaches the string listener. An int
        // argument or no argument skips it, so hits ends at 1.
        EventManager.instance.fire("Typed", 3);
        EventManager.instance.fire("Typed");
        EventManager.instance.fire("Typed", "x");
        EventManager.instance.unregister<string>("Typed", s);
        Assert.Equal(1, hits);
    }
}

public class ReefVersionStateTests
{
    /// <summary>
    /// The arguments are the local, current and latest versions. A local copy that matches a
    /// current version behind the latest asks for an app update. No local copy means a download,
    /// and all three equal means a load. A local copy older than current replaces the download. A
    /// local copy newer than current, with no latest, cannot be loaded.
    /// </summary>
    [Theory]
    [InlineData("002", "002", "003", State.UPDATE_APP)]
    [InlineData(null, "002", "002", State.DOWNLOAD)]
    [InlineData("002", "002", "002", State.LOAD)]
    [InlineData("001", "002", "002", State.DELETE_DOWNLOAD)]
    [InlineData("003", "002", null, State.CAN_NOT_BE_LOADED)]
    public void LocalBundleVersionDecidesWhatALoadDoes(string local, string current, string latest, State expected)
    {
        Assert.Equal(expected, UI_ReeflistElement.getLocalReefVersionState("FL_KEYS001", local, current, latest));
    }
}

public class GeoTests
{
    [Fact]
    public void DegreesMinutesCarryAndHemispheres()
    {
        // -27.9999999° gives 59.999994 minutes, which rounds to 60.000 at three decimals and
        // carries over into 28°0.000'. The negative latitude prints S and leaves m_lat_sign false.
        var p = new GeoUtil.LatLon_DegMinSec(-27.9999999, 33.5, 1);
        Assert.Equal("28°0.000'S 33°30.000'E", p.toDegMinDecString());
        Assert.False(p.m_lat_sign);
    }

    [Fact]
    public void BearingIsClockwiseFromNorth()
    {
        var origin = new GeoUtil.LatLon_Decimal { m_lat = 0, m_lon = 0 };
        Assert.Equal(90.0, GeoUtil.GetBearing(origin, new GeoUtil.LatLon_Decimal { m_lat = 0, m_lon = 1 }).m_bearing, 6);
        Assert.Equal(270.0, GeoUtil.GetBearing(origin, new GeoUtil.LatLon_Decimal { m_lat = 0, m_lon = -1 }).m_bearing, 6);
        // A negative bearing wraps into 0 to 360, so -10 becomes 350.
        Assert.Equal(350.0, new GeoUtil.Bearing(-10).m_bearing, 6);
    }
}

public class MathHelperTests
{
    [Fact]
    public void SignedAngleAndRounding()
    {
        // The sign follows the turn from the first vector to the second: right to up is +90 and up
        // to right is -90. round snaps 12.4 to the nearest multiple of 0.5, which is 12.5.
        Assert.Equal(90f, MathHelper.angleBetweenPosNeg(Vector2.right, Vector2.up), 3);
        Assert.Equal(-90f, MathHelper.angleBetweenPosNeg(Vector2.up, Vector2.right), 3);
        Assert.Equal(12.5f, MathHelper.round(12.4f, 0.5f), 4);
    }
}
