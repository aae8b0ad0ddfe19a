using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AwsTests : EngineTest
{
    readonly List<string> m_log = new List<string>();

    void Setup()
    {
        Application.logMessageReceived += (text, _, _) => m_log.Add(text);
        new GameObject("AWS").AddComponent<AWS_Util>();
        Engine.RunFrames(1);
        Assert.True(Engine.RunUntil(() => AWS_Util.instance.IdentityId != null));
    }

    [Fact]
    public void SampleHotspotIsPushedReadBackWithItsPhotoAndListed()
    {
        Setup();
        var tests = new GameObject("AWS_Tests").AddComponent<AWS_Tests>();
        tests.m_image = new GameObject("Photo", typeof(RectTransform)).AddComponent<Image>();
        tests.m_hotspotPhoto = new Texture2D(4, 2);
        tests.m_sampleHotspot = new UserHotspot(AWS_Util.instance.IdentityId) { reefId = "EG_MPN002", title = "Wreck", description = "bow" };

        tests.PushSampleHotspot();
        Assert.True(Engine.RunUntil(() => m_log.Exists(l => l.StartsWith("Sync Success"))));
        tests.GetSampleHotspot();
        Assert.True(Engine.RunUntil(() => tests.m_image.sprite != null));
        Assert.Equal(4, tests.m_image.sprite.texture.width);
        Assert.Contains(m_log, l => l.Contains("Title: Wreck"));

        UserHotspots_Util.ShareHotspot(tests.m_sampleHotspotId);
        Assert.True(Engine.RunUntil(() => m_log.Exists(l => l.StartsWith("Inserted Hotspot"))));
        tests.ListSampleHotspots();
        Assert.True(Engine.RunUntil(() => m_log.Exists(l => l.StartsWith("Get Hotspots:") && l.Contains("EG_MPN002, title: Wreck, bow"))));
    }
}
