// Stand-in for the Unity engine: Physics queries over the live colliders, LayerMask with the project's layers,
// and the OnMouse* messages sent to the object under the mouse each frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct LayerMask
    {
        // Unity's built-in layers and the user layers the app names (VelreLio.FableLayers gives WaterSurfaceEditing as 30).
        static readonly string[] s_names = Names();
        static string[] Names()
        {
            var n = new string[32];
            n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI";
            n[8] = "DetailTerrain"; n[30] = "WaterSurfaceEditing";
            return n;
        }

        public static int NameToLayer(string layerName) => Array.IndexOf(s_names, layerName);
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2, DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;
        internal static void ResetState() { gravity = new Vector3(0f, -9.81f, 0f); queriesHitTriggers = true; s_mouseOver = s_mouseDown = null; }

        // Hits of every live collider on the mask, nearest first, one per collider.
        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f) return hits;
            Vector3 d = direction.normalized;
            bool triggers = q == QueryTriggerInteraction.Collide || q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers;
            Collider.s_all.RemoveAll(c => c.m_destroyed);
            foreach (var c in Collider.s_all.ToArray())
                if (c.Live && (layerMask & 1 << c.gameObject.layer) != 0 && (triggers || !c.isTrigger) && c.Cast(origin, d, radius, out var hit) && hit.distance <= maxDistance)
                    hits.Add(hit);
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }
        static bool First(List<RaycastHit> hits, out RaycastHit hit)
        {
            hit = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => First(Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>
        /// Hits come back sorted nearest first, because they are built by the same sorted cast that
        /// Raycast uses. Unity does not promise any order for the hits of RaycastAll, so callers
        /// that need the nearest must sort them themselves.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction).ToArray();

        /// <summary>Sweeps a sphere along the ray; colliders it overlaps at the start are not hit, as Unity's.</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => First(Cast(origin, direction, Mathf.Max(radius, 0f), maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        // ---- OnMouse* messages ----
        static GameObject s_mouseOver, s_mouseDown;

        // As Unity: a ray from the main camera through the mouse; Enter/Over/Exit to the object under it, Down/Drag/Up to the pressed one.
        static void MouseMessages()
        {
            Camera cam = Camera.main;
            GameObject over = null;
            if (cam != null && Raycast(cam.ScreenPointToRay(Input.mousePosition), out var hit, cam.farClipPlane, cam.cullingMask & DefaultRaycastLayers))
                over = hit.collider.gameObject;
            if (over != s_mouseOver)
            {
                if (s_mouseOver != null) Send(s_mouseOver, "OnMouseExit");
                s_mouseOver = over;
                if (over != null) Send(over, "OnMouseEnter");
            }
            if (over != null) Send(over, "OnMouseOver");
            if (Input.GetMouseButtonDown(0) && over != null) { s_mouseDown = over; Send(over, "OnMouseDown"); }
            else if (s_mouseDown != null && Input.GetMouseButton(0)) Send(s_mouseDown, "OnMouseDrag");
            if (Input.GetMouseButtonUp(0) && s_mouseDown != null)
            {
                GameObject down = s_mouseDown;
                s_mouseDown = null;
                Send(down, "OnMouseUp");
                if (down == over) Send(down, "OnMouseUpAsButton");
            }
        }
        static void Send(GameObject go, string message)
        {
            foreach (var mb in go.GetComponents<MonoBehaviour>()) if (mb.isActiveAndEnabled) Engine.SendMessageTo(mb, message);
        }

        // Joins BeforeUpdate at the first frame, so it runs after Input has taken this frame's injected events.
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init() => Engine.BeforeUpdate += JoinAfterInput;
        static void JoinAfterInput() { Engine.BeforeUpdate -= JoinAfterInput; Engine.BeforeUpdate += MouseMessages; }
    }
}
