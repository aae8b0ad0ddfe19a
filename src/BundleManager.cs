/*
 * Keeps a static list of loaded asset bundles. Add refuses a bundle already in the list, and
 * Unload ignores null, drops the bundle from the list, then unloads it.
 */
using System.Collections.Generic;
using UnityEngine;

public static class BundleManager 
{
	public static List<AssetBundle> m_loadedBundles = new List<AssetBundle>();
    public static bool Add(AssetBundle assetBundle) 
	{
		if(m_loadedBundles.Contains(assetBundle)) 
		{
			return false;
		}
		
		m_loadedBundles.Add(assetBundle);
		
   		return true;
    }

	private static bool Remove(AssetBundle assetBundle) 
	{
		return m_loadedBundles.Remove(assetBundle);
    }

	public static void Unload(AssetBundle assetBundle, bool unloadAllAssets = true) 
	{
		if(assetBundle == null) return;
		
		Remove(assetBundle);
		assetBundle.Unload(unloadAllAssets);
    }
}
