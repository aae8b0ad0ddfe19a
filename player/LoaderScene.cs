using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Player.LoginScene;

namespace Player
{
    /// <summary>
    /// The region map scene ("LoaderScene": the regions, each card loads a region bundle) and the region scenes of
    /// region bundles (the same map with that region's reefs). The map is a world-space canvas seen by the
    /// orthographic main camera (1 unit = 1 pixel); the list, menus and panels are on overlay canvases.
    /// </summary>
    public static class LoaderScene
    {
        /// <summary>A map picture: its size, the GPS (lat, lon) of its top left and bottom right corners (the two
        /// reference markers) and its towns.</summary>
        public sealed class Map
        {
            public Vector2 Size, Gps0, Gps1;
            public (string name, float lat, float lon)[] Towns;
        }

        public static readonly Map World = new Map
        {
            Size = new Vector2(3600f, 2200f), Gps0 = new Vector2(72f, -180f), Gps1 = new Vector2(-60f, 180f),
            Towns = new[] { ("Vienna", 48.21f, 16.37f), ("Hurghada", 27.26f, 33.81f), ("Miami", 25.76f, -80.19f) },
        };

        /// <summary>The region scenes by scene name (stubs/content's region bundles).</summary>
        public static readonly Dictionary<string, Map> Regions = new Dictionary<string, Map>
        {
            ["EG_HRG000_LoaderScene"] = new Map
            {
                Size = new Vector2(2400f, 2400f), Gps0 = new Vector2(27.45f, 33.6f), Gps1 = new Vector2(26.95f, 34.1f),
                Towns = new[] { ("Hurghada", 27.257f, 33.812f), ("El Gouna", 27.395f, 33.678f), ("Makadi Bay", 26.99f, 33.9f) },
            },
            ["FL_KEYS000_LoaderScene"] = new Map
            {
                Size = new Vector2(3600f, 1800f), Gps0 = new Vector2(25.3f, -81.9f), Gps1 = new Vector2(24.4f, -80.1f),
                Towns = new[] { ("Key Largo", 25.086f, -80.447f), ("Islamorada", 24.924f, -80.628f), ("Marathon", 24.726f, -81.047f), ("Key West", 24.555f, -81.78f) },
            },
        };

        /// <summary>A region bundle's scene is this map with the region's reefs (and the bundle's map picture).</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init() => AssetBundle.SceneBuilder = (bundle, path) => { AppWide.Build(); Build(Path.GetFileNameWithoutExtension(path), bundle); };

        public static void Build() => Build(null, null);

        static void Build(string regionScene, AssetBundle bundle)
        {
            bool isRegion = regionScene != null;
            Map map = isRegion ? Regions[regionScene] : World;

            var refs = Kit.Go("RegionMapReferences").Add<RegionMapReferences>();
            var cam = Camera();
            cam.orthographic = true;
            cam.orthographicSize = Screen.height * 0.5f;
            cam.transform.position = new Vector3(0f, 0f, -100f);
            var camController = cam.gameObject.Add<RegionMapCameraController>();
            Kit.EventSystem();

            // ---- the map ----
            var world = Kit.Ui("RegionMap", null);
            ((RectTransform)world.transform).sizeDelta = map.Size;
            var worldCanvas = world.Add<Canvas>();
            worldCanvas.renderMode = RenderMode.WorldSpace;
            worldCanvas.worldCamera = cam;
            var regionMap = world.Add<UI_RegionMap>();
            var mapImage = Kit.Image(world.transform, "Map");
            mapImage.color = new Color(0.1f, 0.3f, 0.5f);
            string picture = bundle?.GetAllAssetNames().FirstOrDefault(n => n.EndsWith("_map.png"));
            if (picture != null && bundle.LoadAsset<Texture2D>(picture) is Texture2D tex)
                mapImage.sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            var trigger = mapImage.gameObject.Add<EventTrigger>();
            foreach (var (id, method) in new[] { (EventTriggerType.PointerDown, "onRegionMapPointerDown"), (EventTriggerType.Drag, "onRegionMapDrag"), (EventTriggerType.PointerUp, "onRegionMapPointerUp") })
            {
                var entry = new EventTrigger.Entry { eventID = id };
                entry.callback.AddPersistentListener(regionMap, method);
                trigger.triggers.Add(entry);
            }
            var mt = mapImage.transform;
            var towns = Kit.Ui("Towns", mt).transform;
            foreach (var (name, lat, lon) in map.Towns)
            {
                var town = At(Kit.Ui("Town_" + name, towns), 0.5f, 0.5f, MapPos(map, lat, lon), 10f, 10f);
                var icon = Kit.Label(town.transform, "Icon", "+");
                At(Kit.Label(icon.transform, "Name", name).gameObject, 0.5f, 0f, new Vector2(0f, -2f), 160f, 18f, 0.5f, 1f);
            }
            var ref0 = At(Kit.Ui("Ref0", mt), 0.5f, 0.5f, MapPos(map, map.Gps0.x, map.Gps0.y), 1f, 1f);
            var ref1 = At(Kit.Ui("Ref1", mt), 0.5f, 0.5f, MapPos(map, map.Gps1.x, map.Gps1.y), 1f, 1f);
            var markers = Kit.Ui("Markers", mt);
            regionMap.Set("m_reefMarkerPrefab", MarkerPrefab()).Set("m_regionMapContainer", world.transform).Set("m_reefMarkersContainer", markers.transform)
                .Set("m_cityMarkersContainer", towns).Set("m_WGS84_marker_0", ref0.transform).Set("m_WGS84_marker_0_pos", map.Gps0)
                .Set("m_WGS84_marker_1", ref1.transform).Set("m_WGS84_marker_1_pos", map.Gps1);

            // ---- the list, search and filter (left), top bar, info, menu, payment ----
            var ui = Kit.Canvas("UI", 0).transform;
            var top = Kit.Image(ui, "TopBar").gameObject.Place(0f, 0.92f, 1f, 1f).transform;
            var title = Loc(top, "Title", isRegion ? "rm_title_reefs" : "rm_title_regions").gameObject.Place(0.3f, 0f, 0.6f, 1f);
            top.gameObject.Add<UI_Reeflist_ProjectModifier>(("m_regionTitleTransform", title.transform), ("m_y40LogoGO", Kit.Image(top, "Y40Logo", false).gameObject));
            var panel = Kit.Image(ui, "ListPanel").gameObject.Place(0f, 0f, 0.3f, 0.92f).transform;

            var list = Kit.Ui("Reeflist", panel).Place(0f, 0f, 0.95f, 0.86f);
            list.Add<RectMask2D>();
            var target = Row(Kit.Ui("ScrollTarget", list.transform), 0f);
            var card = Card(list.transform);
            var scrollbar = Kit.Image(panel, "Scrollbar").gameObject.Place(0.95f, 0f, 1f, 0.86f);
            var bar = Kit.Image(scrollbar.transform, "Bar");
            bar.raycastTarget = false;
            var brt = (RectTransform)At(bar.gameObject, 0.5f, 1f, Vector2.zero, 0f, 40f, 0.5f, 1f).transform;
            brt.anchorMin = new Vector2(0f, 1f);
            brt.anchorMax = Vector2.one;
            var controller = list.Add<UI_ReeflistController>(("m_reeflistElement", card.transform), ("m_scrollTowardTarget", target.transform),
                ("m_scrollbar_bar", brt), ("m_scrollbar_background", scrollbar.transform), ("m_processAsRegionBundle", !isRegion));

            Loc(panel, "ListTitle", isRegion ? "rm_reefs" : "rm_regions").gameObject.Place(0.03f, 0.86f, 0.6f, 0.92f);
            Kit.Label(panel, "Count").gameObject.Place(0.6f, 0.86f, 1f, 0.92f).Add<UI_ReefCount>();
            var search = Kit.Ui("Search", panel).Place(0f, 0.92f, 1f, 1f);
            var searchSide = search.Add<UI_Search>();
            var field = Kit.Input(search.transform, "SearchField", "rm_search");
            field.gameObject.Place(0.02f, 0.1f, 0.8f, 0.9f);
            field.transform.Find("Placeholder").gameObject.Add<TextLocalizer>();
            field.onValueChanged.AddPersistentListener(searchSide, "onSearchTextChanged");
            searchSide.Set("m_inputField", field);
            Kit.Button(search.transform, "ClearSearch", searchSide, "onSearchTextCleared", "x").gameObject.Place(0.82f, 0.1f, 0.98f, 0.9f);

            var filter = Filter(panel, ui, map);
            var filterToggle = Kit.Toggle(top, "FilterToggle", false, filter, "onToggleFilterMenu", "rm_filter");
            filterToggle.gameObject.Place(0.2f, 0.1f, 0.29f, 0.9f);
            filterToggle.transform.Find("Label").gameObject.Add<TextLocalizer>();
            filter.Set("m_filterMenuToggle", filterToggle);

            Info(ui, filter);
            var (payment, otherApps) = (Payment(ui), Menu(ui, top));
            Provisional(ui);

            var popups = Popups();
            var loading = Loading();
            Introduction();

            refs.Set("m_refs.UI_regionMap", regionMap).Set("m_refs.UI_reeflistController", controller).Set("m_refs.mapScale", mt)
                .Set("m_refs.mapImage", mapImage).Set("m_refs.UI_loadingScreenCanvas", loading.GetComponent<Canvas>())
                .Set("m_refs.UI_payment", payment).Set("m_refs.UI_popupsController", popups)
                .Set("m_refs.regionMapCameraController", camController).Set("m_refs.otherAppsPanel", otherApps);
        }

        /// <summary>The card template the list copies (a child of the list, as UI_ReeflistController destroys it).</summary>
        static GameObject Card(Transform list)
        {
            // The name is the card's own text (its rect is the card's hit area), so `show` prints "<id>_title: <name>".
            var card = Row(Kit.Ui("Card", list), 70f);
            var name = card.Add<Text>();
            name.alignment = TextAnchor.UpperCenter;
            var e = card.Add<UI_ReeflistElement>();
            var background = Kit.Image(card.transform, "Background");
            background.raycastTarget = false;
            var selector = Kit.Label(card.transform, "Selector", ">>");
            At(selector.gameObject, 0f, 1f, new Vector2(2f, -2f), 20f, 20f, 0f, 1f);
            var thumb = Kit.Image(card.transform, "Thumb");
            thumb.raycastTarget = false;
            At(thumb.gameObject, 0f, 1f, new Vector2(12f, -5f), 80f, 60f, 0f, 1f);
            var load = At(Btn(card.transform, "Load", null, null, "rm_dive").gameObject, 1f, 1f, new Vector2(-6f, -5f), 70f, 28f, 1f, 1f);
            var activate = At(Btn(card.transform, "Activate", null, null, "rm_activate").gameObject, 1f, 1f, new Vector2(-6f, -5f), 70f, 28f, 1f, 1f);
            var info = At(Kit.Button(card.transform, "Info", null, null, "i").gameObject, 1f, 1f, new Vector2(-6f, -37f), 70f, 28f, 1f, 1f);
            GameObject Icon(string n, string key, float x) => At(Loc(card.transform, n, key).gameObject, 0f, 1f, new Vector2(x, -38f), 60f, 24f, 0f, 1f);
            Text Count(string n, float x) => At(Kit.Label(card.transform, n).gameObject, 0f, 1f, new Vector2(x, -100f), 120f, 24f, 0f, 1f).GetComponent<Text>();
            e.Set("m_reefNameText", name).Set("m_background", background).Set("m_reefImage", thumb).Set("m_selector", selector).Set("m_loadReefButton", load)
                .Set("m_activateReefButton", activate).Set("m_reefInfoButton", info)
                .Set("m_fishIcon", Icon("Fish", "rm_fish", 98f)).Set("m_bigFishIcon", Icon("BigFish", "rm_big_fish", 158f))
                .Set("m_coralsIcon", Icon("Corals", "rm_corals", 218f)).Set("m_wrecksIcon", Icon("Wrecks", "rm_wrecks", 278f))
                .Set("m_hotspotsCountText", Count("Hotspots", 12f)).Set("m_toursCountText", Count("Tours", 140f));
            return card;
        }

        /// <summary>The reef marker prefab: icons (the selected one is raised to the markers' container), name, dive and buy buttons.</summary>
        static RectTransform MarkerPrefab() => Kit.Prefab(() =>
        {
            // The marker's own text is its name (no hit target: a tap on the map selects), so `show` prints "<id>_title: <name>".
            var m = At(Kit.Ui("ReefMarker", null), 0.5f, 0.5f, Vector2.zero, 200f, 20f);
            var name = m.Add<Text>();
            name.raycastTarget = false;
            var icon = At(Kit.Ui("Icon", m.transform), 0.5f, 0.5f, new Vector2(0f, 20f), 20f, 20f);
            var deselected = Kit.Label(icon.transform, "Deselected", "o");
            var selected = Kit.Label(icon.transform, "Selected", "@");
            var dive = At(Btn(m.transform, "Dive", null, null, "rm_dive").gameObject, 0.5f, 0.5f, new Vector2(0f, -24f), 70f, 22f);
            var buy = At(Btn(m.transform, "Buy", null, null, "rm_activate").gameObject, 0.5f, 0.5f, new Vector2(0f, -24f), 70f, 22f);
            m.Add<UI_ReefMarker>(("m_deselectedIcon", deselected.transform), ("m_selectedIcon", selected.transform), ("m_diveButton", dive),
                ("m_buyButton", buy), ("m_name", name));
            return (RectTransform)m.transform;
        });

        /// <summary>Filter/Menu/Scroll View/Viewport/Content with the criteria; LocationsMenu holds one Toggle_Town per map town.</summary>
        static UI_Filter Filter(Transform panel, Transform canvas, Map map)
        {
            var go = Kit.Ui("Filter", panel);
            var filter = go.Add<UI_Filter>();
            var menu = Kit.Image(go.transform, "Menu", false).gameObject;
            var active = Kit.Toggle(menu.transform, "FilterActive", true, filter, "onToggleFilterState", "rm_filter_active");
            active.gameObject.Place(0.02f, 0.94f, 0.6f, 0.99f);
            active.transform.Find("Label").gameObject.Add<TextLocalizer>();
            var content = Kit.Ui("Content", Kit.Ui("Viewport", Kit.Ui("Scroll View", menu.transform).Place(0f, 0f, 1f, 0.93f).transform).transform).transform;

            GameObject Section(string header, string key, string open, float x, float y, int rows, string name = null)
            {
                var h = Kit.Toggle(content, header, false, filter, open, key);
                h.transform.Find("Label").gameObject.Add<TextLocalizer>();
                At(h.gameObject, 0f, 1f, new Vector2(x, y), 180f, 24f, 0f, 1f);
                return At(Kit.Ui(name ?? header + "Menu", content, false), 0f, 1f, new Vector2(x + 6f, y - 28f), 174f, rows * 24f, 0f, 1f);
            }
            Toggle Criterion(GameObject sub, int row, string name, string key, string method, object arg = null, bool on = false)
            {
                var t = Kit.Toggle(sub.transform, name, on, null, null, key);
                t.transform.Find("Label").gameObject.Add<TextLocalizer>();
                At(t.gameObject, 0f, 1f, new Vector2(0f, -row * 24f), 170f, 22f, 0f, 1f);
                if (arg == null) t.onValueChanged.AddPersistentListener(filter, method); else t.onValueChanged.AddPersistentListener(filter, method, arg);
                return t;
            }
            void Group(GameObject sub, string method, params (string name, string key)[] choices)
            {
                var group = sub.Add<ToggleGroup>();
                for (int i = 0; i < choices.Length; i++) Criterion(sub, i, choices[i].name, choices[i].key, method, i, i == 0).Set("m_Group", group);
            }

            var attractions = Section("Attractions", "rm_attractions", "onToggleAttractions", 4f, -4f, 4);
            Criterion(attractions, 0, "Fish", "rm_fish", "onToggleFishFilter");
            Criterion(attractions, 1, "BigFish", "rm_big_fish", "onToggleBigFishFilter");
            Criterion(attractions, 2, "Corals", "rm_corals", "onToggleCoralsFilter");
            Criterion(attractions, 3, "Wrecks", "rm_wrecks", "onToggleWrecksFilter");
            var difficulty = Section("Difficulty", "rm_difficulty", "onToggleDifficulty", 4f, -134f, 4);
            Group(difficulty, "onToggleDifficultyLvl", ("AnyDifficulty", "rm_any"), ("Easy", "rm_easy"), ("Medium", "rm_medium"), ("Hard", "rm_hard"));
            var entry = Section("Entry", "rm_entry", "onToggleAccessibility", 4f, -264f, 4);
            Group(entry, "onToggleEntry", ("AnyEntry", "rm_any"), ("Beach", "rm_beach"), ("Dayboat", "rm_dayboat"), ("SafariBoat", "rm_safari_boat"));
            var location = Section("Location", "rm_location", "onToggleLocation", 196f, -4f, map.Towns.Length, "LocationsMenu");
            for (int i = 0; i < map.Towns.Length; i++)
            {
                var t = Kit.Toggle(location.transform, "Toggle_" + map.Towns[i].name.Replace(' ', '_'), true, null, null, map.Towns[i].name);
                At(t.gameObject, 0f, 1f, new Vector2(0f, -i * 24f), 170f, 22f, 0f, 1f);
                t.onValueChanged.AddPersistentListener(filter, "onToggleLocationName", t);
            }
            var availability = Section("Availability", "rm_availability", "onToggleAvailibility", 196f, -264f, 3);
            Group(availability, "onToggleAvailibilityState", ("AllReefs", "rm_any"), ("Available", "rm_available"), ("NotAvailable", "rm_not_available"));

            GameObject Stripe(string name) => At(Kit.Image(go.transform, name, false).gameObject, 0f, 1f, new Vector2(0f, -2f), 6f, 3f, 0f, 1f);
            var enabled = Stripe("FilterEnabled");
            var disabled = Stripe("FilterDisabled");
            enabled.GetComponent<Image>().raycastTarget = disabled.GetComponent<Image>().raycastTarget = false;
            filter.Set("m_canvasRectTransform", canvas).Set("m_filterMenuGO", menu).Set("m_attractionsGO", attractions).Set("m_difficultyGO", difficulty)
                .Set("m_accessibilityGO", entry).Set("m_locationGO", location).Set("m_availibilityGO", availability)
                .Set("m_filterToggleEnabledGO", enabled).Set("m_filterToggleDisabledGO", disabled).Set("m_filterActiveToggle", active);
            return filter;
        }

        /// <summary>The reef info panel (right); its container opens for the current reef.</summary>
        static void Info(Transform ui, UI_Filter filter)
        {
            var info = Kit.Ui("Info", ui).Add<UI_Info>();
            var c = Kit.Image(info.transform, "InfoContainer", false).gameObject.Place(0.62f, 0f, 1f, 0.92f).transform;
            Text Line(string name, string key, float y, float x0 = 0.04f, float x1 = 0.96f, bool loc = false)
            {
                var t = loc ? Loc(c, name, key) : Kit.Label(c, name, key);
                t.gameObject.Place(x0, y, x1, y + 0.06f);
                return t;
            }
            Text Key(string name, string key, float y) => Line(name, key, y, 0.04f, 0.45f, true);
            GameObject Coordinate(string name, float y)
            {
                var go = Kit.Ui(name, c).Place(0.45f, y, 0.96f, y + 0.06f);
                string[] parts = { "Sign", "Deg", "Min", "Sec" };
                for (int i = 0; i < 4; i++) Kit.Label(go.transform, parts[i]).gameObject.Place(i * 0.25f, 0f, i * 0.25f + 0.25f, 1f);
                return go;
            }
            var title = Line("Title", "rm_blank", 0.9f, loc: true);
            var excerpt = Line("Excerpt", "rm_blank", 0.82f, loc: true);
            var description = Line("Description", "rm_blank", 0.62f, loc: true);
            description.gameObject.Place(0.04f, 0.62f, 0.96f, 0.82f);
            Key("DifficultyLabel", "rm_difficulty", 0.54f);
            var easy = Line("EasyIcon", "rm_easy", 0.54f, 0.45f, 0.96f, true).gameObject;
            var medium = Line("MediumIcon", "rm_medium", 0.54f, 0.45f, 0.96f, true).gameObject;
            var hard = Line("HardIcon", "rm_hard", 0.54f, 0.45f, 0.96f, true).gameObject;
            Key("MaxDepthLabel", "rm_max_depth", 0.47f);
            var depth = Line("MaxDepth", "", 0.47f, 0.45f);
            Key("LatitudeLabel", "rm_latitude", 0.40f);
            var lat = Coordinate("Latitude", 0.40f);
            Key("LongitudeLabel", "rm_longitude", 0.33f);
            var lon = Coordinate("Longitude", 0.33f);
            Key("EntryLabel", "rm_entry", 0.26f);
            var access = Line("EntryType", "", 0.26f, 0.45f);
            Key("HotspotsLabel", "rm_hotspots", 0.19f);
            var hotspots = Line("HotspotList", "", 0.09f, 0.45f);
            hotspots.gameObject.Place(0.45f, 0.09f, 0.96f, 0.25f);
            Btn(c, "CloseInfo", info, "hideReefInfoScreen", "close").gameObject.Place(0.3f, 0.01f, 0.7f, 0.08f);
            info.Set("m_infoContainerGO", c.gameObject).Set("m_title", title).Set("m_description", description).Set("m_excerpt", excerpt)
                .Set("m_uiFilter", filter).Set("m_easyDifficultyGO", easy).Set("m_mediumDifficultyGO", medium).Set("m_hardDifficultyGO", hard)
                .Set("m_maxTourDepthText", depth).Set("m_latitudeGO", lat).Set("m_longitudeGO", lon).Set("m_hotspotsText", hotspots)
                .Set("m_accessibilityText", access);
        }

        static UI_Payment Payment(Transform ui)
        {
            var p = Kit.Image(ui, "Payment", false).gameObject.Place(0.3f, 0.15f, 0.7f, 0.85f);
            var pay = p.Add<UI_Payment>();
            var title = Loc(p.transform, "ReefTitle", "rm_blank");
            title.gameObject.Place(0.05f, 0.85f, 0.95f, 0.97f);
            Loc(p.transform, "PaymentText", "rm_payment_text").gameObject.Place(0.05f, 0.7f, 0.95f, 0.84f);
            Text Price(string name, float x) { var t = Kit.Label(p.transform, name); t.gameObject.Place(x, 0.5f, x + 0.4f, 0.6f); return t; }
            var sub = Price("SubscribePrice", 0.05f);
            var buy = Price("BuyPrice", 0.55f);
            Loc(p.transform, "PerMonth", "rm_per_month").gameObject.Place(0.05f, 0.42f, 0.45f, 0.5f);
            var count1 = Price("ReefCount1", 0.05f);
            count1.gameObject.Place(0.05f, 0.6f, 0.45f, 0.7f);
            var count2 = Price("ReefCount2", 0.55f);
            count2.gameObject.Place(0.55f, 0.6f, 0.95f, 0.7f);
            Btn(p.transform, "Subscribe", pay, "subscribe", "rm_subscribe").gameObject.Place(0.05f, 0.28f, 0.45f, 0.4f);
            Btn(p.transform, "Buy", pay, "buy", "rm_buy").gameObject.Place(0.55f, 0.28f, 0.95f, 0.4f);
            var restore = Btn(p.transform, "Restore", pay, "restorePurchases", "rm_restore_purchases").gameObject.Place(0.05f, 0.14f, 0.95f, 0.25f);
            Btn(p.transform, "ClosePayment", pay, "closePaymentScreen", "close").gameObject.Place(0.3f, 0.02f, 0.7f, 0.12f);
            pay.Set("m_restorePurchasesButtonGO", restore).Set("m_subscribePrice", sub).Set("m_buyPrice", buy)
                .Set("m_reefTitle", title.GetComponent<TextLocalizer>()).Set("m_reefCount_1", count1).Set("m_reefCount_2", count2);
            return pay;
        }

        /// <summary>Top bar menu and back buttons, the side menu with its panels (settings, other apps, FAQ) and terms of use.</summary>
        static OtherAppsPanel Menu(Transform ui, Transform top)
        {
            var menu = Kit.Ui("Menu", ui).Add<UI_MenuRegionMap>();
            Kit.Toggle(top, "MenuToggle", false, menu, "toggleMenuMenu", "rm_menu").gameObject.Place(0f, 0.1f, 0.09f, 0.9f)
                .transform.Find("Label").gameObject.Add<TextLocalizer>();
            var back = Btn(top, "Back", menu, "onBackPressed", "back").gameObject.Place(0.1f, 0.1f, 0.19f, 0.9f);
            var side = Kit.Image(menu.transform, "SideMenu", false).gameObject.Place(0f, 0f, 0.25f, 0.92f).transform;
            var group = side.gameObject.Add<ToggleGroup>();
            group.allowSwitchOff = true;
            GameObject Panel(string name) => Kit.Image(side, name, false).gameObject.Place(1.04f, 0.087f, 2.96f, 0.978f);
            GameObject Item(GameObject go, int row) => go.Place(0.05f, 0.9f - row * 0.11f, 0.95f, 0.99f - row * 0.11f);
            Toggle Tab(string name, string key, string method, int row)
            {
                var t = Kit.Toggle(side, name, false, menu, method, key);
                t.transform.Find("Label").gameObject.Add<TextLocalizer>();
                t.Set("m_Group", group);
                Item(t.gameObject, row);
                return t;
            }
            void Close(GameObject panel, Toggle tab) => Btn(panel.transform, "Close", tab, "set_isOn", "close", false).gameObject.Place(0.35f, 0.02f, 0.65f, 0.1f);

            var settings = Panel("SettingsPanel");
            settings.Add<SettingsPanel>();
            Loc(settings.transform, "SettingsTitle", "rm_settings").gameObject.Place(0.05f, 0.88f, 0.95f, 0.98f);
            Loc(settings.transform, "LanguageLabel", "rm_language").gameObject.Place(0.05f, 0.7f, 0.45f, 0.8f);
            var dropdown = Kit.Ui("LanguageDropdown", settings.transform).Place(0.5f, 0.7f, 0.95f, 0.8f);
            dropdown.Add<Image>();
            dropdown.Add<Dropdown>(("m_CaptionText", Kit.Label(dropdown.transform, "Label")), ("m_Options", AppWide.Languages()));
            dropdown.Add<UI_LanguageSelector>();
            Close(settings, Tab("Settings", "rm_settings", "toggleSettingsPanel", 0));

            var others = Panel("OtherAppsPanel");
            var otherApps = others.Add<OtherAppsPanel>();
            Loc(others.transform, "OtherAppsTitle", "rm_other_apps").gameObject.Place(0.05f, 0.88f, 0.95f, 0.98f);
            string[] apps = { "RedSea:OpenUrl_RedSea", "Attersee:OpenUrl_Attersee", "Kreidesee:OpenUrl_Kreidesee", "Florida:OpenUrl_Florida", "Homepage:openUrl_CyraLixHomepage" };
            for (int i = 0; i < apps.Length; i++)
            {
                string[] a = apps[i].Split(':');
                Btn(others.transform, a[0], otherApps, a[1], "rm_app_" + a[0].ToLowerInvariant()).gameObject.Place(0.2f, 0.72f - i * 0.12f, 0.8f, 0.82f - i * 0.12f);
            }
            Close(others, Tab("OtherApps", "rm_other_apps", "toggleOtherAppsPanel", 1));

            var faq = Panel("FAQPanel");
            faq.Add<FAQPanel>();
            Loc(faq.transform, "FAQTitle", "rm_faq").gameObject.Place(0.05f, 0.88f, 0.95f, 0.98f);
            Loc(faq.transform, "FAQText", "rm_faq_text").gameObject.Place(0.05f, 0.15f, 0.95f, 0.85f);
            Close(faq, Tab("FAQ", "rm_faq", "toggleFAQPanel", 2));

            var terms = Kit.Image(menu.transform, "TermsOfUsePanel", false).gameObject.Place(0.26f, 0.08f, 0.74f, 0.9f);
            var tou = terms.Add<TermsOfUse>(("m_text", Kit.Label(terms.transform, "TermsText").gameObject.Place(0.05f, 0.15f, 0.95f, 0.95f)));
            Btn(terms.transform, "Close", tou, "HideTermsOfUse", "close").gameObject.Place(0.35f, 0.02f, 0.65f, 0.1f);
            Item(Btn(side, "TermsOfUse", tou, "ShowTermsOfUse", "rm_terms_of_use").gameObject, 3);
            var restore = Item(Btn(side, "RestorePurchases", menu, "restorePurchases", "rm_restore_purchases").gameObject, 4);
            var unregister = Item(Btn(side, "UnregisterDevice", menu, "unregisterCurrentDevice", "unregister_device").gameObject, 5);
            var download = Item(Btn(side, "DownloadOffline", menu, "downloadContentForOfflineUsage", "rm_download_offline").gameObject, 6);

            menu.Set("m_menuMenuGO", side.gameObject).Set("m_settingsPanel", settings).Set("m_otherAppsPanel", others).Set("m_faqPanel", faq)
                .Set("m_restorePurchaseButtonGO", restore).Set("m_backButtonGO", back).Set("m_downloadAllContentButtonGO", download)
                .Set("m_unregisterDeviceButtonGO", unregister);
            return otherApps;
        }

        /// <summary>The temporary reef-id loader (bottom right): a debug entry, switched off as a shipped scene holds it.</summary>
        static void Provisional(Transform ui)
        {
            var go = Kit.Ui("Provisional", ui, false).Place(0.82f, 0.01f, 0.99f, 0.07f);
            var input = Kit.Input(go.transform, "ReefIdInput", "reef id");
            input.gameObject.Place(0f, 0f, 0.6f, 1f);
            var button = Kit.Button(go.transform, "LoadById", null, null, "load");
            button.gameObject.Place(0.62f, 0f, 1f, 1f);
            go.Add<Provisional_RegionMap>(("m_input", input), ("m_button", button));
        }

        /// <summary>The login scene's loading screen (hidden here) with safety tip, abort and continue-with-local.</summary>
        static UI_LoadingScreen Loading()
        {
            var loading = LoadingScreen();
            var t = loading.transform;
            var cwl = Kit.Ui("ContinueWithLocal", t).Add<UI_ContinueWithLocal>();
            var cont = Btn(cwl.transform, "Continue", cwl, "continueWithLocal", "rm_continue_with_local").gameObject.Place(0.4f, 0.1f, 0.6f, 0.17f);
            cont.SetActive(false);
            cwl.Set("m_continueWithLocalButton", cont);
            loading.Set("m_continueWithLocal", cwl);
            var tip = Kit.Label(t, "SafetyTip");
            tip.gameObject.Place(0.2f, 0.6f, 0.8f, 0.72f).Add<UI_SafetyTips>(("m_safetyTipText", tip));
            Btn(t, "AbortLoading", null, null, "cancel").gameObject.Place(0.42f, 0.02f, 0.58f, 0.08f).Add<UI_AbortLoadingButton>();
            loading.GetComponent<Canvas>().enabled = false;
            return loading;
        }

        /// <summary>UI_Introduction (kept across scenes): one child per IntroductionState.Flags step, and the dive-mode intro; the
        /// text boxes sit above the middle, clear of the list, the info panel and the overview's buttons; the overview tour's sit
        /// right of the overview menu's links.</summary>
        static void Introduction()
        {
            var canvas = Kit.Canvas("Introduction", 25).transform;
            var intro = canvas.gameObject.AddComponent<UI_Introduction>();
            GameObject Step(string flag, string key, params string[] buttons)
            {
                var step = Kit.Ui(flag, canvas, false);
                if (key != null)
                {
                    float x = flag.StartsWith("OVERVIEW") ? 0.67f : 0.32f;
                    var box = Kit.Image(step.transform, "Box").gameObject.Place(x, 0.6f, x + 0.28f, 0.8f).transform;
                    Loc(box, "Text", key).gameObject.Place(0.02f, 0.45f, 0.98f, 0.98f);
                    for (int i = 0; i < buttons.Length; i++)
                    {
                        string[] b = buttons[i].Split(':');
                        Btn(box, b[0], intro, b[1], b[0] == "OK" ? "ok" : "rm_skip").gameObject.Place(0.55f + i * 0.22f, 0.05f, 0.75f + i * 0.22f, 0.4f);
                    }
                }
                return step;
            }
            GameObject Arrow(GameObject step, string name = "Arrow")
            {
                At(Kit.Label(step.transform, name, "<--").gameObject, 0.5f, 0.5f, Vector2.zero, 40f, 20f, 0f, 0.5f);
                return step;
            }
            Step("START", "intro_start", "OK:START_OK", "Skip:START_SKIP");
            var dive = Step("DIVE_INTO_OVERVIEW", "intro_dive_into_overview");
            At(Loc(dive.transform, "ClickHere", "intro_click_here").gameObject, 0.5f, 0.5f, Vector2.zero, 120f, 20f, 1.1f, 0.5f);
            Step("OVERVIEW_BEGIN", "intro_overview_begin", "OK:OVERVIEW_BEGIN_OK", "Skip:OVERVIEW_SKIP");
            Step("OVERVIEW_NAVIGATION", "intro_overview_navigation", "OK:OVERVIEW_NAVIGATION_OK", "Skip:OVERVIEW_SKIP");
            var shader = Step("OVERVIEW_SHADER", "intro_overview_shader", "OK:OVERVIEW_SHADER_OK", "Skip:OVERVIEW_SKIP");
            Arrow(shader, "Arrow_0"); Arrow(shader, "Arrow_1"); Arrow(shader, "Arrow_2");
            Arrow(Step("OVERVIEW_DIVE_MODE", "intro_overview_dive_mode", "OK:OVERVIEW_DIVE_MODE_OK", "Skip:OVERVIEW_SKIP"));
            Step("OVERVIEW_END", "intro_overview_end");
            Step("REEFLIST_FUNCTIONALITY", "intro_reeflist", "OK:REEFLIST_FUNCTIONALITY_OK", "Skip:REGIONMAP_INTERACTION_SKIP");
            Step("REGIONMAP_INTERACTION_FUNCTIONALITY", "intro_regionmap", "OK:REGIONMAP_INTERACTION_FUNCTIONALITY_OK", "Skip:REGIONMAP_INTERACTION_SKIP");
            Arrow(Step("ACTIVATE_REEF_FUNCTIONALITY", "intro_activate_reef", "OK:ACTIVATE_REEF_FUNCTIONALITY_OK"));
            Arrow(Step("REEF_INFO_FUNCTIONALITY", "intro_reef_info", "OK:REEF_INFO_FUNCTIONALITY_OK"));
            Step("END_MESSAGE", "intro_end_message", "OK:END_MESSAGE_OK");
            Step("END", null);
            Step("IDLE_REGIONMAP", null);
            var divemode = Step("DivemodeIntro", "intro_divemode", "OK:DIVE_MODE_INTRO_OK");
            Loc(divemode.transform, "MovementControl", "intro_movement").gameObject.Place(0.05f, 0.3f, 0.3f, 0.4f);
            Loc(divemode.transform, "OrientationControl", "intro_orientation").gameObject.Place(0.7f, 0.3f, 0.95f, 0.4f);
            intro.Set("m_divemodeIntro", divemode);
        }

        // ---- layout helpers ----

        /// <summary>Anchors at one point of the parent (ax, ay), a fixed size, the pivot (px, py) at pos from that point.</summary>
        static GameObject At(GameObject go, float ax, float ay, Vector2 pos, float w, float h, float px = 0.5f, float py = 0.5f)
        {
            var rt = (RectTransform)go.transform;
            rt.anchorMin = rt.anchorMax = new Vector2(ax, ay);
            rt.pivot = new Vector2(px, py);
            rt.sizeDelta = new Vector2(w, h);
            rt.anchoredPosition = pos;
            return go;
        }

        /// <summary>A list row: full width, its top at 80% of the list's height (y 0 is the selected card's place).</summary>
        static GameObject Row(GameObject go, float h)
        {
            var rt = (RectTransform)go.transform;
            rt.anchorMin = new Vector2(0f, 0.8f);
            rt.anchorMax = new Vector2(1f, 0.8f);
            rt.pivot = new Vector2(0.5f, 1f);
            rt.sizeDelta = new Vector2(0f, h);
            return go;
        }

        /// <summary>Map units from the map's centre, as UI_RegionMap places reefs (Mercator between the two reference corners).</summary>
        static Vector2 MapPos(Map map, float lat, float lon)
        {
            static double Y(double lat) => 180 / Math.PI * Math.Log(Math.Tan(Math.PI / 4 + lat * Math.PI / 360));
            double fx = (lon - map.Gps0.y) / (map.Gps1.y - map.Gps0.y), fy = (Y(lat) - Y(map.Gps0.x)) / (Y(map.Gps1.x) - Y(map.Gps0.x));
            return new Vector2((float)((fx - 0.5) * map.Size.x), (float)((0.5 - fy) * map.Size.y));
        }
    }
}
