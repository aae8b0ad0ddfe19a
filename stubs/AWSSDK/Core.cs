// Stand-in for the AWS SDK for Unity, core: regions, SDK set-up, callback results, service errors and the local data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using UnityEngine;

namespace Amazon
{
    public class RegionEndpoint
    {
        private static readonly Dictionary<string, RegionEndpoint> s_regions = new Dictionary<string, RegionEndpoint>();

        internal string SystemName { get; private set; }

        public static RegionEndpoint GetBySystemName(string systemName)
        {
            lock (s_regions)
            {
                if (!s_regions.TryGetValue(systemName, out RegionEndpoint region))
                    s_regions[systemName] = region = new RegionEndpoint { SystemName = systemName };
                return region;
            }
        }
    }

    public static class UnityInitializer
    {
        internal static bool s_attached;

        // The SDK's callbacks are dispatched to the main thread once this has been called.
        public static void AttachToGameObject(GameObject gameObject)
        {
            if (gameObject == null)
                throw new ArgumentNullException(nameof(gameObject));
            s_attached = true;
        }
    }

    public static class AWSConfigs
    {
        public enum HttpClientOption { UnityWWW, UnityWebRequest }

        /// <summary>
        /// This is stored but never read in this stub; in the SDK it chooses which Unity HTTP
        /// client sends requests.
        /// </summary>
        public static HttpClientOption HttpClient { get; set; }
    }
}

namespace Amazon.Runtime
{
    public class AmazonServiceResult<TResponse>
    {
        public TResponse Response { get; internal set; }
        public Exception Exception { get; internal set; }
    }

    public class AmazonServiceException : Exception
    {
        public AmazonServiceException(string message) : base(message) { }
    }

    internal static class Service
    {
        // Does the work now and hands its result or error to the callback on the main thread in the next frame.
        internal static void Call<T>(Func<T> work, Action<AmazonServiceResult<T>> callback)
        {
            if (!UnityInitializer.s_attached)
                throw new InvalidOperationException("Amazon.UnityInitializer.AttachToGameObject must be called before the SDK is used.");
            var result = new AmazonServiceResult<T>();
            // The work runs synchronously on the calling thread, so a slow operation stalls the
            // caller, unlike the SDK, whose calls run in the background.
            try { result.Response = work(); }
            catch (Exception e) { result.Exception = e; }
            if (callback != null)
                Engine.Post(() => callback(result));
        }
    }
}

namespace Amazon.Util
{
    // Where the stand-in keeps the services' data: <persistentDataPath>/aws.
    public static class LocalStore
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None, Formatting = Formatting.Indented };

        public static string Root { get { return Path.Combine(Application.persistentDataPath, "aws"); } }

        internal static string Safe(string name) { return Regex.Replace(name, @"^\.|[^\w.-]", "_"); }

        internal static string PathOf(params string[] parts)
        {
            string path = Root;
            foreach (string part in parts)
                path = Path.Combine(path, Safe(part));
            return path;
        }

        internal static T Read<T>(string path) where T : new()
        {
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path), Settings) : new T();
        }

        internal static void Write(string path, object data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(data, Settings));
        }
    }
}
