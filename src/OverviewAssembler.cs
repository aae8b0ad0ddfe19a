using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

public static class LinkedListExtension {

  /// <summary>
  /// Yields the nodes rather than the values, so callers can reach Next, Previous or remove a node.
  /// The next node is read after the yield, so removing the current node while looping ends the
  /// walk early.
  /// </summary>
  public static IEnumerable<LinkedListNode<T>> Nodes<T>(this LinkedList<T> list) {
    var node = list.First;
    while (node != null) {
      yield return node;
      node = node.Next;
    }
  }
}

public class OverviewAssembler : SceneAssembler
{
    private Reef m_reef; // reference to reef info for current assembling
    
    private LinkedList<ThumnbailLoadingDefinition> m_thumbnailLoadQueue;
    /// <summary>
    /// The number of thumbnail requests still waiting on their callback. TriggerThumbnailLoading
    /// only starts a request while this is zero.
    /// </summary>
    private int m_currentlyRunningThumbnailDownloads; 

    private void Start()
    {
    }

    public override IEnumerator Init(Reef reef, AssetBundle reefBundle)
    {
        m_reef = reef;

        Debug.Log("Initializing Overview. Reef: " + reef.id + ", bundle: " + (reefBundle != null ? "Yes" : "Null"));

		if (reefBundle != null)
		{
			// Load correct startup prefab for this scene from AssetBundle
        	var bundleRequest = reefBundle.LoadAssetAsync(reefBundle.GetAllAssetNames()[0]); 
    	    yield return bundleRequest;

	        // Get object data from assetBundle
    	    Instantiate(bundleRequest.asset);
		}

        // Initialize
        Init();

		// Destroy this assembler
		Destroy(this);

		// Finished
        yield break;
    }

    private void Init()
    {
        // get reference to scene index
        var sceneIndex = GetComponent<OverviewSceneIndex>();
        sceneIndex.Init();

        // Initiate objects (hotspots, points of interests etc.)
        InitInfoObjects();

		// WaterBox
		GameObject waterBoxGO = sceneIndex.m_waterBoxGO;
		if (waterBoxGO != null)
		{
			// Add simple water to overview
			waterBoxGO.AddComponent<SimpleWater>();
			
			// The water box is made a solid concave collider here, so it blocks rather than acts
			// as a trigger.
			swapWaterBoxMeshColliderBetweenTriggerAndConcave(waterBoxGO, true);
			
			// Additional collision at top of water for diving start
	        Bounds waterBounds = waterBoxGO.GetComponent<Collider>().bounds;
			var colliderObj = new GameObject(); 
			// The roof collider spans 125% of the water's width and depth, for example 40 x 2 x 40
			// for a water box 32 wide and 32 deep. It sits at height 1 plus the offset.
			colliderObj.transform.localScale = new Vector3(waterBounds.size.x  * 1.25f, 2f, waterBounds.size.z  * 1.25f); 
			colliderObj.transform.position = new Vector3(waterBounds.center.x, 1 + WaterLook.WATERTOPCOLLISION_Y_OFFSET, waterBounds.center.z);
			colliderObj.transform.parent = sceneIndex.m_divemodeAdditionalCollidersGO.transform;
			colliderObj.name = "RoofTopCollider"; 
			colliderObj.AddComponent<BoxCollider>();
		}
		
        // Reef ids starting with "JO" turn on the booking and more-info buttons.
        if (ReefInfo.instance.m_reef.id.StartsWith("JO"))
        {
			OverviewReferences.refs.bookYourDiveButtonAqaba.SetActive(true);
			OverviewReferences.refs.moreInfoButtonInDivesiteInfoPanel.SetActive(true);
        }

		if (AppInfo.instance.customAppId == "IT_YFT000" && OverviewReferences.refs.visitY40ButtonGO != null)
		{
			OverviewReferences.refs.visitY40ButtonGO.SetActive(true);
		}
		
	 	SetupStaticBatching();
    }

	public static void swapWaterBoxMeshColliderBetweenTriggerAndConcave(GameObject waterBoxGO, bool setConcave)
	{
		MeshCollider waterBoxMeshCollider = waterBoxGO.GetComponent<MeshCollider>();
		if (waterBoxMeshCollider != null)
		{
			if (setConcave)
			{
		        waterBoxMeshCollider.isTrigger = false;
				// A trigger mesh collider must be convex, so the trigger flag is cleared before
				// convex is turned off. When switching back, convex is set first.
				waterBoxMeshCollider.convex = false;
			}
			else
			{
				waterBoxMeshCollider.convex = true;
		        waterBoxMeshCollider.isTrigger = true;
			}
		}
	}

    private void SetupStaticBatching() {
        // try to combine hierarchy
        Batching.tryStaticCombineWithHierarchyModification(OverviewSceneIndex.instance.m_props);
        // static combine all the fish from the object (which merges all materials and submeshes too)
        Batching.tryStaticCombine(OverviewSceneIndex.instance.m_mediumres);
    }

    // Initialize the hotspots and POIs
    private void InitInfoObjects()
    {
        foreach (Transform tr_hot in GoUtil.GetChildren(OverviewSceneIndex.instance.m_hotspots))
        {
            // Hotspot children are matched to reef data by ids such as "h012", and tour children
            // by ids such as "t003".
            InitializeHotspotObject(tr_hot, ParseIdFromObjectName(tr_hot.name, "h"));
        }

        foreach (Transform tr_tour in GoUtil.GetChildren(OverviewSceneIndex.instance.m_tours))
        {
            InitializeTourObject(tr_tour, ParseIdFromObjectName(tr_tour.name, "t"));
        }

        // Init images
		LoadAllPicturesForThisReef(m_reef);
		// LoadAllPicturesForThisReef only queues pictures, so this call is what starts the first
		// download.
		TriggerThumbnailLoading();
    }

    private static string ParseIdFromObjectName(string name, string prefix)
    {
        int idNumber = -1;
        // Reads the three characters after the first one. A name shorter than four characters
        // throws. If those characters don't parse, the name itself is the id.
        if (!Int32.TryParse(name.Substring(1, 3), out idNumber))
            idNumber = -1;

        if (idNumber > -1)
        {
            return prefix + idNumber.ToString().PadLeft(3, '0');
        }
        return name;
    }

    private void LoadAllPicturesForThisReef(Reef reef)
    {
        // Loop Hotspots
        foreach (var hotspot in reef.hotspots)
        {
            // Start i = 1, because first image has already been loaded and assigned
            for (var i = 1; i < hotspot.pictures.Count; i++)
            {
                // Add thumbnail to loading queue
	            AddThumbnailToLoadingQueue(new ThumnbailLoadingDefinition() {
                    m_picture = hotspot.pictures[i],
                });
            }
        }

        // Loop Tours
        foreach (var tour in reef.tours)
        {
            // Every tour picture is queued, and none is assigned to an object, so these downloads
            // only warm the thumbnail cache.
            for (var i = 0; i < tour.pictures.Count; i++)
            {
                // Add thumbnail to loading queue
	            AddThumbnailToLoadingQueue(new ThumnbailLoadingDefinition() {
                    m_picture = tour.pictures[i],
                });
            }
        }
    }

	private void InitializeHotspotObject(Transform tr_hot, string hotspotId)
	{
		// delete old, replace with new
		GameObject obj = GoUtil.ReplaceGameObject(tr_hot, OverviewReferences.prefabs.m_hotspotPrefab, "MARKER_HOTSPOT_"+hotspotId);
		
		// Set position
		obj.transform.position = tr_hot.position;

		// Init default to inactive
		obj.SetActive(false);
		
		// Parent
		obj.transform.SetParent(OverviewReferences.refs.m_worldUiCanvas.transform);

		// Get Hotspot data from Reef info
		Hotspot2 ctrl = obj.GetComponent<Hotspot2>();
		
		Reef.Hotspot hotspotInfoData = m_reef.hotspots.Find(h => h.id == hotspotId);
		if (hotspotInfoData != null)
		{
			ctrl.Init(hotspotInfoData, hotspotId);
			ctrl.OnLanguageChange(AppSettings.instance.Localization.UserLanguage);
	
			// Replace thumbnail with icon if existing
			if (hotspotInfoData.icon != "none" && !string.IsNullOrEmpty(hotspotInfoData.icon))
			{
				// An icon from Resources takes the place of the thumbnail. The download callback
				// later skips these hotspots so the icon is not overwritten.
				AssignThumbnailTo3DHotspot(ctrl, Resources.Load<Texture2D>("Icons/" + hotspotInfoData.icon));
				ctrl.m_image.material.shader = OverviewReferences.shaders.m_hotspotLabelShader;
			}

			// The first picture jumps to the front of the queue because it becomes the marker's
			// image. Pictures from index 1 on are queued later at the back, and duplicates are
			// dropped.
			if (hotspotInfoData.pictures.Count > 0)
			{
				// Add thumbnail to loading queue
				AddThumbnailToLoadingQueue(new ThumnbailLoadingDefinition() {
                    m_picture = hotspotInfoData.pictures[0],
					m_hotspotController = ctrl
                }, true);
			}
			else
			{
				Debug.LogWarning("Info JSON does not have Thumbnail for Hotspot " + hotspotId);
			}
		}
	}

    private void InitializeTourObject(Transform tr_tour, string tourId)
    {
        // Get tour points
        List<Vector3> points = new List<Vector3>();
        // GetComponentsInChildren includes the root transform, which is skipped here. The points
        // keep hierarchy order.
        foreach (var tr_point in tr_tour.GetComponentsInChildren<Transform>())
        {
            // Add 3d positions to list of points
            // get all children transforms
            if (tr_point != tr_tour)
            {
                points.Add(tr_point.position);
            }
        }

        var tourMetaInfo = m_reef.tours.Find(t => t.id == tourId);
        
        // Get tour meta-data from Reef info
        if (tourMetaInfo != null)
        {
            // delete old, replace with new
            GameObject obj = GoUtil.ReplaceGameObject(tr_tour, OverviewReferences.prefabs.m_tourPrefab, "TOUR_" + tourId);

            // Get controller instance
            var ctrl = obj.GetComponent<TourController>();

            // Set values
            ctrl.m_points = points;
            ctrl.m_tourData = tourMetaInfo;

            // Initialize tour game object
            ctrl.Init();

            tourMetaInfo.m_tourController = ctrl;
        } 
        else if (Debug.isDebugBuild)
        {
            Debug.LogWarning("No tour info found for ID: " + tourId);
        }
    }

	
    private class ThumnbailLoadingDefinition
    {
        public Reef.Picture m_picture; // required
		public Hotspot2 m_hotspotController; // optional
		
		/// <summary>
		/// Two definitions are equal when their picture links and hotspots match, so the same link
		/// is queued only once for each hotspot. GetHashCode is not overridden, so this equality
		/// holds only for Contains and similar linear searches, not hashed collections.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is ThumnbailLoadingDefinition)
			{
				return m_picture.link == ((ThumnbailLoadingDefinition)obj).m_picture.link
					&& m_hotspotController == ((ThumnbailLoadingDefinition)obj).m_hotspotController;
			}
			return false;
		}
    }

    private void AddThumbnailToLoadingQueue(ThumnbailLoadingDefinition definition, bool priority = false)
    {
        if (m_thumbnailLoadQueue == null)
            m_thumbnailLoadQueue = new LinkedList<ThumnbailLoadingDefinition>();

		// Check if def already exists
		if (m_thumbnailLoadQueue.Contains(definition))
			return;
		
		if (priority)
		{
	        m_thumbnailLoadQueue.AddFirst(definition);
		}
		else
		{
	        m_thumbnailLoadQueue.AddLast(definition);
		}
    }

    private void TriggerThumbnailLoading()
    {
		// Trigger additional image downloads, if the previous one has succeeded
		if (m_thumbnailLoadQueue != null && m_thumbnailLoadQueue.Count > 0)
		{
			// Don't start any parallel downloads, for Flash-Server
			if (m_currentlyRunningThumbnailDownloads == 0)
			{
				// Get next item and remove it from queue
				var thumbnailDef = m_thumbnailLoadQueue.First.Value;
		        // The item is removed before the request starts, so a failed download is not
		        // retried.
		        m_thumbnailLoadQueue.RemoveFirst();
		
				m_currentlyRunningThumbnailDownloads++;

	            // One request at a time. Each callback starts the next, so the queue drains in
	            // sequence as long as every request calls back.
	            ReefDataUtil.GetOrCreateThumbnail(ReefInfo.instance.m_reef.id,  
                        thumbnailDef.m_picture, 
                        delegate (Texture2D thumbPicture)  
                        {    
					    	// Download completed...							
							m_currentlyRunningThumbnailDownloads--;
							
							// If def has hotspot controller node, assign texture to hotspot. Otherwise discard the texture
							if (thumbnailDef.m_hotspotController != null)
							{
								// Only assign texture to hotspot, if there isn't a icon to display
						        if (thumbnailDef.m_hotspotController.m_hotspotData.icon == "none" || string.IsNullOrEmpty(thumbnailDef.m_hotspotController.m_hotspotData.icon))
                                {
                                    AssignThumbnailTo3DHotspot(thumbnailDef.m_hotspotController, thumbPicture);
                                }
							}
							else
							{
								// A texture no hotspot needs is destroyed right away to free its
								// memory.
								Destroy(thumbPicture);
							}
                           	
							// Trigger next download item...				        
							TriggerThumbnailLoading();
					    }
                );
			}
		}
    }

    private void AssignThumbnailTo3DHotspot(Hotspot2 hotspotObject, Texture2D texture)
    {
        if (texture != null)
        {
            hotspotObject.gameObject.SetActive(true);
            hotspotObject.SetImage(texture);
        }
        else
        {
            Debug.LogError("Thumbnail for " + hotspotObject.m_hotspotData.id + " was NULL");
        }
    }
}
