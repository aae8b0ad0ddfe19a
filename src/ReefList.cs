using System;
using System.Collections.Generic;
using static Reef;

/** This class holds the meta data about dive spots that are available to the user.
 * It gets filled with data as soon as the App starts. To get an instance of it you need to wait
 * for the finish of the loading screen.
 */
[Serializable]
public class ReefList
{
    /// <summary>
    /// The host that is put into every link pattern through the domain placeholder.
    /// </summary>
    public string domain;
    public ReefLinkPatterns patterns;

    public string latestBundleVersionCode = "001";

    public List<Item> reefs = new List<Item>();

    /** Returns the meta data object of the Item with the given Id, or an empty one if no matching Item was found.
     * @param itemId The Id of the item you want to get. */
    public Item Get(string itemId)
    {
        for (int i = 0; i < reefs.Count; i++)
        {
            var item = reefs[i];
            if (item.id == itemId)
            {
                return item;
            }
        }

        // A miss returns a default struct with a null id and null lists rather than null, so
        // callers should check id.
        return new Item();
    }

    /// <summary>
    /// Item is a struct, so the changed copy has to be written back into the list or the change is
    /// lost.
    /// </summary>
    public void setVersionCode(string itemId, string versionCode)
    {
        for ( int i = 0; i < reefs.Count; i++ )
        {
            var item = reefs[i];
            if (item.id == itemId)
            {
                item.versionCode = versionCode;
                reefs[i] = item;
                break;
            }
        }
    }

    [Serializable]
    public class ReefLinkPatterns
    {
        public string info;
        public string bundle;
        public string pictures;
        public string reef_thumbs;

        public string ApplyInfoPattern(string domain, string reefId, string bundleVersion) 
        {
            return ReefInfoLinkPattern.Apply(info, domain, reefId, bundleVersion);
        }
        public string ApplyBundlePattern(string domain, string pfshort, string reefId, string bundleVersion)
        {
            return ReefBundleLinkPattern.Apply(bundle, domain, pfshort, reefId, bundleVersion);
        }
        public string ApplyPicturePattern(string domain, string reefId, string filename)
        {
            return ReefPictureLinkPattern.Apply(pictures, domain, reefId, filename);
        }
        public string ApplyThumbPattern(string domain, string reefId)
        {
            return ReefThumbLinkPattern.Apply(reef_thumbs, domain, reefId);
        }
    }

    [Serializable]
    public struct GPS
    {
        public float lat;
        public float lon;
    }
    
    /// <summary>
    /// HotspotItem Metadata struct.
    /// </summary>
    [Serializable]
    public struct HotspotItem
    {
        public List<LanguageItem> languages;
    }
    
    /// <summary>
    /// Item Metadata struct.
    /// </summary>
    [Serializable]
    public struct Item
    {
        public string id;
        public GPS gps;

        public float maxTourDepth;
        public List<HotspotItem> hotspots;
        public int hotspotsCount;
        public int toursCount;

        public bool fish;
        public bool corals;
        public bool bigFish;
        public bool wrecks;

        public int entry;
        public int challenge;

        /// <summary>
        /// The version is kept only at runtime and is excluded from serialization.
        /// </summary>
        [NonSerialized] public string versionCode;

        public List<LanguageContent> languages;
    }

    [Serializable]
    public struct LanguageItem
    {
        public string code;
        public string title;
    }
}
