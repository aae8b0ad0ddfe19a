using UnityEngine;
using Xunit;

public class AwsTests : EngineTest
{
    void Setup()
    {
        new GameObject("AWS").AddComponent<AWS_Util>();
        Engine.RunFrames(1);
        Assert.True(Engine.RunUntil(() => AWS_Util.instance.IdentityId != null));
    }

    [Fact]
    public void LicenceActivationIsRefused()
    {
        Setup();
        string answer = null;
        AWS_Util.instance.LambdaInvoke("ActivateUserLicense", "{\"user\":\"diver\",\"password\":\"secret\"}", (response, data) => answer = data);
        Assert.True(Engine.RunUntil(() => answer != null));
        var reply = Serializer.Json.Read<ActivateUserLicenseResponse>(answer);
        Assert.False(reply.activate_success);
    }
}
