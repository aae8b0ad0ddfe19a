using UnityEngine;
using Xunit;

// A test that runs the app as the player does: the content server, the registered scenes, the first scene.
public abstract class PlayerTest : IDisposable
{
    protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "dive-tests", Guid.NewGuid().ToString("N"));
    protected readonly List<string> Log = new List<string>();
    protected ContentServer.Server Server;
    readonly Player.Commands m_commands = new Player.Commands(TextWriter.Null);

    protected PlayerTest(bool serveContent = true)
    {
        Application.logMessageReceived += Record;
        Server = Player.Program.Start(DataPath, serveContent);
    }

    void Record(string text, string trace, LogType type) => Log.Add(text);

    protected static string Screen => Player.Commands.Show();
    protected void Do(params string[] lines) { foreach (var line in lines) m_commands.Run(line); }
    protected static bool WaitFor(Func<bool> condition, float seconds = 10f) => Engine.RunUntil(condition, seconds);
    protected bool Logged(string start) => Log.Exists(l => l.StartsWith(start));
    /// <summary>A user stored by the test's own call, once start-up is done (the licence stand-in refuses every login).</summary>
    protected static void StoreUser(string expires, params string[] reefs)
    {
        Assert.True(WaitFor(() => AppInitializer.instance != null && AppInitializer.instance.IsInitialized));
        PlayerPrefsDatabase.instance.setUser(new User { name = "diver", password = "secret", is_license_activated = true,
            license_expiration_date_string = expires, accessible_reefs = new List<string>(reefs) });
    }
    /// <summary>The preview (debug) scene, whose button the login scene holds switched off: a test opens it directly.</summary>
    protected static void OpenPreview() { Engine.LoadScene(Array.IndexOf(Player.Scenes.Names, "preview")); Engine.RunSeconds(0.5f); }

    public void Dispose()
    {
        Application.logMessageReceived -= Record;
        Server?.Dispose();
        Engine.Reset();
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }
}
