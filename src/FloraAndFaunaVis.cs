/*
 * Builds a panel of flora and fauna thumbnails for the current reef from sprites under Resources,
 * using the names in ReefLoader.instance.Reef.flora_and_fauna. Awake fills a lookup from name to
 * thumbnail path. Once the scene is initialized, onSceneInitialized counts how many names resolve
 * to a loadable sprite and destroys the whole GameObject when none do. Turning the box on lays the
 * thumbnails out in three columns inside the scroll view content, each a button that opens the
 * gallery with the full picture. Turning it off destroys those thumbnails again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FloraAndFaunaVis : MonoBehaviour {

	public Transform m_scrollviewContentTransform;

	/// <summary>
	/// Several differently spelled keys share one path. Names not in this lookup are skipped
	/// everywhere.
	/// </summary>
	private Dictionary<string, string> m_floraAndFaunaDic = new Dictionary<string, string>();

	void OnEnable() {
        EventManager.instance.register("OnSceneInitialized",onSceneInitialized);

		// Covers enabling after the event has already fired. The handler then runs at once and
		// removes its own registration.
		if(SceneInitializer.instance.isSceneInitialized){
			onSceneInitialized();
		}
	}

	void OnDisable() {
		// Unregisters only while the scene is still uninitialized, because onSceneInitialized
		// removes the registration itself when it runs.
		if(!SceneInitializer.instance.isSceneInitialized){
			EventManager.instance.unregister("OnSceneInitialized",onSceneInitialized);
		}
	}

	void Awake () {
		// Dictionary.Add throws on a duplicate key, so every key here must be unique.
		m_floraAndFaunaDic.Add("gray shark","FloraAndFauna/Thumbs/greyshark");
		m_floraAndFaunaDic.Add("pygmy seahorse","FloraAndFauna/Thumbs/pygmyseahorse");
		m_floraAndFaunaDic.Add("bygmy seahoarse","FloraAndFauna/Thumbs/pygmyseahorse");
		m_floraAndFaunaDic.Add("elecrtic file clum","FloraAndFauna/Thumbs/electricfileclam");
		m_floraAndFaunaDic.Add("electric file clam","FloraAndFauna/Thumbs/electricfileclam");
		m_floraAndFaunaDic.Add("crabs","FloraAndFauna/Thumbs/crabs");
		m_floraAndFaunaDic.Add("nudibranches","FloraAndFauna/Thumbs/nudibranchs");
		m_floraAndFaunaDic.Add("nudibranchs","FloraAndFauna/Thumbs/nudibranchs");
		m_floraAndFaunaDic.Add("shrimps","FloraAndFauna/Thumbs/shrimps");
		m_floraAndFaunaDic.Add("scorpion fish","FloraAndFauna/Thumbs/scorpionfish");
	}

	private void onSceneInitialized(){
		EventManager.instance.unregister("OnSceneInitialized",onSceneInitialized);

		// Counting only: each sprite is loaded just to test that its path exists, and no reference
		// to it is kept.
		int numVals = 0;
		foreach(var val in ReefLoader.instance.Reef.flora_and_fauna){
			if(m_floraAndFaunaDic.ContainsKey(val)){
				Sprite thumb = Resources.Load<Sprite>(m_floraAndFaunaDic[val]);
				if(thumb!=null){
				   numVals++;
				}
			}
			Resources.UnloadUnusedAssets();
		}
		Resources.UnloadUnusedAssets();

		// With no matching thumbnail the panel has nothing to show, so the object removes itself.
		if(numVals==0){
			Destroy(this.gameObject);
		}
	}


	public void onToggleFloraAndFaunaBox(bool isOn){
		if(isOn){
			enableFloraAndFaunaBox();
		}
		else{
			disableFloraAndFaunaBox();
		}
	}

	private void enableFloraAndFaunaBox(){
		// Reef data is read below, so nothing is built before the scene is initialized.
		if(!SceneInitializer.instance.isSceneInitialized){
			return;
		}

		// The fixed children col1, col2 and col3 are the first anchors. Each variable then tracks
		// the lowest element of its column, so the next thumbnail can be placed under it.
		RectTransform col1LastElement = m_scrollviewContentTransform.Find("col1").GetComponent<RectTransform>();
		RectTransform col2LastElement = m_scrollviewContentTransform.Find("col2").GetComponent<RectTransform>();
		RectTransform col3LastElement = m_scrollviewContentTransform.Find("col3").GetComponent<RectTransform>();

		int thumbCount = 0;
		foreach(var val in ReefLoader.instance.Reef.flora_and_fauna){
			
			if(m_floraAndFaunaDic.ContainsKey(val)){
				Sprite thumb = Resources.Load<Sprite>(m_floraAndFaunaDic[val]);
				if(thumb!=null){
					thumbCount++;
				
					// The running count is appended so that object names stay distinct.
					GameObject floraAndFaunaGO = new GameObject(val+thumbCount,typeof(RectTransform));
					floraAndFaunaGO.transform.SetParent(m_scrollviewContentTransform);
					RectTransform floraAndFaunaRT = floraAndFaunaGO.GetComponent<RectTransform>();
					// Fits inside an 84 by 84 box while keeping the aspect ratio. A 200×100
					// texture gives a ratio of 0.5 and a size of 84 by 42, and a 100×200 one gives
					// 42 by 84. Square textures stay 84 by 84.
					floraAndFaunaRT.sizeDelta = new Vector2(84,84);
					if(thumb.texture.width > thumb.texture.height){
						float ratio = (thumb.texture.height*1.0f) / (thumb.texture.width);
						floraAndFaunaRT.sizeDelta = new Vector2(floraAndFaunaRT.sizeDelta.x,floraAndFaunaRT.sizeDelta.y * ratio);
					}  
					if(thumb.texture.height > thumb.texture.width){
						float ratio = (thumb.texture.width*1.0f) / (thumb.texture.height);
						floraAndFaunaRT.sizeDelta = new Vector2(floraAndFaunaRT.sizeDelta.x*ratio,floraAndFaunaRT.sizeDelta.y);
					}
						
						
					// Positions the thumbnail through UI_RelativePosition against
					// relativeAnchorTarget, which is set further down to the previous element of
					// its column.
					UI_RelativePosition floraAndFaunaUIRelativePosition = floraAndFaunaGO.AddComponent<UI_RelativePosition>();
					floraAndFaunaUIRelativePosition.anchorVertical = UI_RelativePosition.AnchorVertical.BOTTOM;
					floraAndFaunaUIRelativePosition.anchorHorizontal = UI_RelativePosition.AnchorHorizontal.CENTER;
					floraAndFaunaUIRelativePosition.verticalOffset = 5;
						
					Image floraAndFaunaImg = floraAndFaunaGO.AddComponent<Image>();
					floraAndFaunaImg.sprite = thumb;
						
					Button floraAndFaunaBtn = floraAndFaunaGO.AddComponent<Button>();
					Reef.Picture pic = new Reef.Picture();
					// The full-size picture is loaded from the same path with the Thumbs folder
					// swapped for Pics.
					pic.link = m_floraAndFaunaDic[val].Replace("Thumbs","Pics");
					pic.author = "CyraLix";
					pic.thumbImage = floraAndFaunaImg.sprite.texture;
					// The lambda captures this iteration's pic and val, so each button opens its
					// own picture, titled with the name from the reef data.
					floraAndFaunaBtn.onClick.AddListener(()=>{
						List<Reef.Picture> pics = new List<Reef.Picture>();
						pics.Add(pic);
						onMaximizeFloraAndFaunaImg(pics,val);
					});
						
						
						
						
					// Columns are filled round-robin by count: 1, 4 and 7 go to col1; 2, 5 and 8
					// go to col2; 3, 6 and 9 (remainder 0) go to col3.
					if(thumbCount%3 == 1){
					  floraAndFaunaUIRelativePosition.relativeAnchorTarget = col1LastElement;
					  col1LastElement = floraAndFaunaRT;
					}
					else if(thumbCount%3 == 2){
					  floraAndFaunaUIRelativePosition.relativeAnchorTarget = col2LastElement;
					  col2LastElement = floraAndFaunaRT;
					}
					else{
					  floraAndFaunaUIRelativePosition.relativeAnchorTarget = col3LastElement;
					  col3LastElement = floraAndFaunaRT;
					}
				}
			}
		}
		Resources.UnloadUnusedAssets();
	}


	private void disableFloraAndFaunaBox(){
		// Removes only children with an enabled Image that holds a sprite. Destroy takes effect at
		// the end of the frame, so childCount and the indices stay stable during the loop.
		for(int i = 0; i < m_scrollviewContentTransform.childCount; ++i){
			Image img = m_scrollviewContentTransform.GetChild(i).GetComponent<Image>();
			if(img!=null && img.enabled && img.sprite!=null){
				Destroy(img.gameObject);
			}
		}
		Resources.UnloadUnusedAssets();
	}

	public void onMaximizeFloraAndFaunaImg(List<Reef.Picture> pictures,string title){
	   OverviewReferences.refs.UI_Gallery.showGallery(pictures,title,0,true);
	}
}
