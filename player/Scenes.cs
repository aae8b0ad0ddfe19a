using UnityEngine;

namespace Player
{
    /// <summary>The app's scenes in build order, with the names AppInfo recognizes.</summary>
    public static class Scenes
    {
        public static readonly string[] Names = { "login", "LoaderScene", "ReefScene", "preview" };

        /// <summary>The content server's address, or null when it is not started (the app then finds no server).</summary>
        public static string ContentUrl;
        public static string ReefListUrl => (ContentUrl ?? "http://127.0.0.1:9") + "/reefList.json";

        public static void Register()
        {
            Engine.RegisterScene(Names[0], () => { AppWide.Build(); LoginScene.Build(); });
            Engine.RegisterScene(Names[1], () => { AppWide.Build(); LoaderScene.Build(); });
            Engine.RegisterScene(Names[2], () => { AppWide.Build(); ReefScene.Build(); });
            Engine.RegisterScene(Names[3], () => { AppWide.Build(); PreviewScene.Build(); });
        }
    }
}
