using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The app as a user runs it, headless: starts the content server, registers the scenes, loads the
    /// first one and runs frames, reading one typed command a line from standard input.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            string data = args.Length > 0 ? args[0] : Path.Combine(Kit.Root, ".player-data");
            using var server = Start(data);
            Console.WriteLine("Player ready. Commands: " + Commands.Help);
            var lines = new BlockingCollection<string>();
            new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
            var commands = new Commands(Console.Out);
            while (!Engine.QuitRequested)
            {
                if (lines.TryTake(out string line))
                {
                    Console.WriteLine("> " + line);
                    commands.Run(line);
                }
                else if (lines.IsCompleted) break;
                else Engine.Frame();
            }
            Engine.Reset();
            return 0;
        }

        /// <summary>Everything but the command loop: data folder, content server, scenes, first scene.</summary>
        public static ContentServer.Server Start(string persistentDataPath, bool serveContent = true)
        {
            Engine.Reset();
            Engine.SetPersistentDataPath(persistentDataPath);
            // A development build (Unity's build option) when DEVELOPMENT_BUILD=1.
            Debug.isDebugBuild = Environment.GetEnvironmentVariable("DEVELOPMENT_BUILD") == "1";
            Application.streamingAssetsPath = Path.Combine(Kit.Root, "src", "StreamingAssets");
            Resources.RootPath = Path.Combine(Kit.Root, "src", "Resources");
            ContentServer.Server server = serveContent ? ContentServer.Server.Start(Path.Combine(Kit.Root, "stubs", "content")) : null;
            Scenes.ContentUrl = server?.Url;
            Scenes.Register();
            Engine.LoadScene(0);
            return server;
        }
    }
}
