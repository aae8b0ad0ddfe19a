using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    /// <summary>The preview scene: buttons that load a region, a scene or a reef (UI_Preview, ReefElement_Static), and back to login.</summary>
    public static class PreviewScene
    {
        public static void Build()
        {
            LoginScene.Camera();
            Kit.EventSystem();
            var popups = LoginScene.Popups();
            var loading = LoginScene.LoadingScreen();
            var loadingCanvas = loading.GetComponent<Canvas>();
            // The canvas starts disabled and is handed to RegionMapReferences as a Canvas, not as
            // a UI_LoadingScreen.
            loadingCanvas.enabled = false;
            Kit.Go("RegionMapReferences").Add<RegionMapReferences>(("m_refs.UI_popupsController", popups), ("m_refs.UI_loadingScreenCanvas", loadingCanvas));

            var canvas = Kit.Canvas("2D_UI_Preview_WS").transform;
            var preview = canvas.gameObject.AddComponent<UI_Preview>();
            LoginScene.Loc(canvas, "Title", "preview_title").gameObject.Place(0.2f, 0.88f, 0.8f, 0.97f);
            LoginScene.Btn(canvas, "BackButton", preview, "onBackPressed", "back").gameObject.Place(0.02f, 0.88f, 0.15f, 0.97f);

            LoginScene.Loc(canvas, "Regions", "preview_regions").gameObject.Place(0.02f, 0.76f, 0.3f, 0.84f);
            // Each region button sits 0.1 below the last and is 0.08 tall: i = 0 spans 0.66 to
            // 0.74, i = 1 spans 0.56 to 0.64. Its argument and label are the region id.
            var regions = JsonUtility.FromJson<RegionList>(Kit.Data("RegionList.json").text).regions;
            for (int i = 0; i < regions.Count; i++)
                Kit.Button(canvas, "Region_" + regions[i].info.id, preview, "ui_loadRegion", regions[i].info.id, regions[i].info.id).gameObject.Place(0.02f, 0.66f - i * 0.1f, 0.3f, 0.74f - i * 0.1f);
            LoginScene.Loc(canvas, "Scenes", "preview_scenes").gameObject.Place(0.02f, 0.26f, 0.3f, 0.34f);
            Kit.Button(canvas, "Scene_LoaderScene", preview, "ui_loadScene", "LoaderScene", "LoaderScene").gameObject.Place(0.02f, 0.16f, 0.3f, 0.24f);

            LoginScene.Loc(canvas, "Reefs", "preview_reefs").gameObject.Place(0.35f, 0.76f, 0.98f, 0.84f);
            var reefs = JsonUtility.FromJson<ReefList>(Kit.Data("ReefListBackup.json").text).reefs;
            for (int i = 0; i < reefs.Count; i++)
            {
                // Reef rows step down by 0.09 and are 0.07 tall: i = 0 spans 0.68 to 0.75, i = 1
                // spans 0.59 to 0.66.
                float y = 0.68f - i * 0.09f;
                string id = reefs[i].id;
                Kit.Button(canvas, "Reef_" + id, preview, "loadReef", id, id).gameObject.Place(0.35f, y, 0.64f, y + 0.07f);
                // This button has no target, so its click reaches only the ReefElement_Static
                // added to it, which carries the reef id in m_reefID.
                var element = Kit.Button(canvas, "StaticReef_" + id, null, null, id);
                element.gameObject.Place(0.68f, y, 0.98f, y + 0.07f);
                element.onClick.AddPersistentListener(element.gameObject.Add<ReefElement_Static>(("m_reefID", id)), "loadReef");
            }

            // The user-hotspot test panel (AWS_Tests): a sample hotspot on a reef of the content with a placeholder photo,
            // its three buttons and the image that shows the photo fetched back.
            var panel = Kit.Ui("AWS_Tests", canvas).Place(0.35f, 0.02f, 0.98f, 0.28f);
            var tests = panel.Add<AWS_Tests>(("m_image", Kit.Image(panel.transform, "Photo").gameObject.Place(0.78f, 0f, 1f, 1f)),
                ("m_hotspotPhoto", new Texture2D(8, 6) { name = "SamplePhoto" }), ("m_sampleHotspotId", ""),
                ("m_sampleHotspot", JsonUtility.FromJson<UserHotspot>("{\"reefId\":\"FL_KEYS001\",\"title\":\"Sample hotspot\",\"description\":\"Coral head by the mooring line\"}")));
            string[] calls = { "PushSampleHotspot", "GetSampleHotspot", "ListSampleHotspots" };
            // Buttons are 0.24 wide with a gap of 0.02 (0 to 0.24, 0.26 to 0.5, 0.52 to 0.76),
            // leaving 0.78 to 1 for the photo. Each button calls the AWS_Tests method of the same
            // name.
            for (int i = 0; i < calls.Length; i++)
                Kit.Button(panel.transform, calls[i], tests, calls[i], calls[i]).gameObject.Place(i * 0.26f, 0.4f, i * 0.26f + 0.24f, 1f);
        }
    }
}
