/*
 * Checks start-up and login on a started player. The reef list is expected from the server on
 * first launch, from the cache after a restart that serves no content, and from the backup text on
 * a fresh data path; a refused licence activation must show the server's message and allow a
 * second try.
 */
using UnityEngine;
using Xunit;

public class StartUpTests : PlayerTest
{
    [Fact]
    public void ServedReefListIsLoadedOnFirstLaunch()
    {
        Assert.True(WaitFor(() => AppInitializer.instance != null && AppInitializer.instance.IsInitialized));
        Assert.Equal(Server.Url, ReefLoader.instance.ReefList.domain);
        Assert.NotEmpty(ReefLoader.instance.RegionList.regions);
        Assert.Contains("Welcome", Screen);
    }

    [Fact]
    public void WithoutServerTheCachedListThenTheBackupIsUsed()
    {
        Assert.True(WaitFor(() => AppInitializer.instance != null && AppInitializer.instance.IsInitialized));
        string served = Server.Url;
        Server.Dispose();
        // Same data path without content: only the list cached on first launch is left, so the
        // domain stays the served one.
        Server = Player.Program.Start(DataPath, serveContent: false);
        Assert.True(WaitFor(() => AppInitializer.instance != null && AppInitializer.instance.IsInitialized));
        Assert.Equal(served, ReefLoader.instance.ReefList.domain);

        Server = Player.Program.Start(Path.Combine(DataPath, "fresh"), serveContent: false);
        Assert.True(WaitFor(() => AppInitializer.instance != null && AppInitializer.instance.IsInitialized));
        Assert.Contains(ReefLoader.instance.ReefList.domain, AppInitializer.instance.reefListBackup.text);
    }
}

public class LoginTests : PlayerTest
{
    [Fact]
    public void RefusedLoginShowsTheServersMessageAndCanBeRetried()
    {
        WaitFor(() => AppInitializer.instance.IsInitialized);
        Do("type Username diver", "type Password secret", "tap LoginButton");
        Assert.True(WaitFor(() => Screen.Contains("NO LICENCE CAN BE ACTIVATED FOR 'DIVER'")));
        Do("tap OkButton");
        Assert.DoesNotContain("OkButton", Screen);
        Do("tap LoginButton");
        // Two logged calls of the licence lambda show that the retry reached the server again.
        Assert.True(WaitFor(() => Log.FindAll(l => l.StartsWith("Calling lambda 'ActivateUserLicense'")).Count == 2));
    }
}
