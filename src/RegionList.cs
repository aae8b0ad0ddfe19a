/*
 * Holds regions, each a RegionItem that wraps a ReefList.Item with its reef IDs, and also exposes
 * those items as a plain list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using static Reef;

public class RegionList
{
    private List<ReefList.Item> m_regionsAsReeflistItem;

    public string latestBundleVersionCode = "001";

    public List<RegionItem> regions = new List<RegionItem>();

    /// <summary>
    /// Built once, on first read, from the regions present at that time; regions added later are
    /// not included.
    /// </summary>
    public List<ReefList.Item> regionsAsReeflistItem
    {
        get
        {
            if( m_regionsAsReeflistItem == null )
            {
                m_regionsAsReeflistItem = new List<ReefList.Item>();
                foreach( var regionItem in regions )
                {
                    m_regionsAsReeflistItem.Add(regionItem.info);
                }
            }

            return m_regionsAsReeflistItem;
        }
    }

    public void setVersionCode(string itemId, string versionCode)
    {
        for (int i = 0; i < regions.Count; i++)
        {
            // Item is a struct, so this is a copy; the change reaches the list only through the
            // assignment back into the RegionItem.
            var item = regions[i].info;
            if (item.id == itemId)
            {
                item.versionCode = versionCode;
                regions[i].info = item;
                break;
            }
        }

        // The cache holds its own struct copies, so once built it must be patched here as well.
        if( m_regionsAsReeflistItem != null )
        {
            for (int i = 0; i < m_regionsAsReeflistItem.Count; i++)
            {
                var item = m_regionsAsReeflistItem[i];
                if (item.id == itemId)
                {
                    item.versionCode = versionCode;
                    m_regionsAsReeflistItem[i] = item;
                    break;
                }
            }
        }
    }

    [Serializable]
    public class RegionItem
    {
        public ReefList.Item info;
        public List<string> reefs;
        public string lengthUnits;
        public ShaderVisualizationState startVisualization;
    }
}
