using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Player
{
    /// <summary>
    /// The app-wide objects every scene file carries. The first ones survive (DontDestroyOnLoad); the copies
    /// that come with later scenes destroy themselves, and components without a guard of their own sit on an
    /// object with one, so they go with it.
    /// </summary>
    public static class AppWide
    {
        // The content's bundle and info versions (stubs/content: reef bundles *_001, region scenes *_001, latestBundleVersionCode "001").
        public const string BundleVersion = "001", InfoVersion = "001", RegionSceneVersion = "001";

        public static void Build()
        {
            var init = Kit.Go("AppInitializer");
            init.Add<AppInitializer>(("m_reefListUrl", Scenes.ReefListUrl), ("m_reefListBackup", Kit.Data("ReefListBackup.json")),
                ("m_regionList", Kit.Data("RegionList.json")), ("m_assetBundleVersion", BundleVersion),
                ("m_infoJsonVersion", InfoVersion), ("m_regionSceneBundleVersion", RegionSceneVersion));
            init.Add<ReefLoader>();

            Kit.Go("AppInfo").Add<AppInfo>(("m_fullAppName", "Dive Sites"), ("m_buildTypeIdentifier", "standalone"),
                ("m_availableSceneNames", Scenes.Names));
            Kit.Go("AppSettings").Add<AppSettings>(("m_localization", new Localization { m_setLanguageFromUserSystem = true }));
            Kit.Go("LocalizationManager").Add<LocalizationManager>(("m_localizationAsset", Localization()));
            Kit.Go("PlayerPrefsDatabase").Add<PlayerPrefsDatabase>();

            // The analytics and the purchase logger have no DontDestroyOnLoad of their own: they sit on the kept AWS object,
            // where their guards meet the copy each later scene brings.
            var aws = Kit.Go("AWS");
            aws.Add<AWS_Util>();
            aws.Add<LambdaLogger>();
            aws.Add<ZENRILIA_Analytics>();
            aws.Add<Firebase_Analytics>(("m_trackingCode", "UA-00000000-1"));
            aws.Add<Google_Analytics>(("m_trackingCode", "UA-00000000-1"), ("m_productName", "Dive Sites"),
                ("m_bundleIdentifier", "com.example.divesites"), ("m_bundleVersion", "1.0"));
            aws.Add<Unity_Analytics>();
            aws.Add<Facebook_Analytics>();

            Kit.Go("PurchaseManagerInitializer").Add<PurchaseManagerInitializer>(("m_freeReefs", new List<string>()));
            Kit.Go("InternetConnectionState").Add<InternetConnectionState>();
            Kit.Go("MemoryMonitor").Add<MemoryMonitor>();
            Kit.Go("iOS_API").Add<iOS_API>();
            Kit.Go("WebGL_API").Add<WebGL_API>();
            // ScreenState has no duplicate guard (it only keeps itself in Start): the first scene loaded carries it. It reads
            // AppInfo's state on sceneLoaded, so it comes after AppInfo.
            if (Object.FindObjectOfType<ScreenState>() == null) Kit.Go("ScreenState").Add<ScreenState>();
        }

        /// <summary>The language dropdowns' authored options: the available languages in their own names, in AvailableLanguages' order.</summary>
        public static List<UnityEngine.UI.Dropdown.OptionData> Languages() => new List<UnityEngine.UI.Dropdown.OptionData> { new("Deutsch"), new("English") };

        /// <summary>One LocalizationKeys asset from every src/Data/Localization/*.json (by file name; a key's first entry wins).</summary>
        public static LocalizationKeys Localization()
        {
            var all = ScriptableObject.CreateInstance<LocalizationKeys>();
            all.collections = new List<LocalizationKeys.KeyValueCollection>();
            var seen = new HashSet<string>();
            foreach (string file in Directory.GetFiles(Path.Combine(Kit.Root, "src", "Data", "Localization"), "*.json").OrderBy(f => f, StringComparer.Ordinal))
            {
                var part = ScriptableObject.CreateInstance<LocalizationKeys>();
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), part);
                all.languages ??= part.languages;
                foreach (var c in part.collections)
                    if (seen.Add(c.key))
                        all.collections.Add(new LocalizationKeys.KeyValueCollection { key = c.key, values = all.languages.Select(l => c.values[part.languages.IndexOf(l)]).ToList() });
            }
            return all;
        }
    }
}
