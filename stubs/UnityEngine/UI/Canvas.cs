// Stand-in for the Unity engine: Canvas (screen-space sizing), CanvasGroup, CanvasScaler, masks and RectTransformUtility.
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    // A MonoBehaviour here (a Behaviour in Unity) so that it hears OnEnable and fits the screen before the UI under it wakes.
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : MonoBehaviour
    {
        [SerializeField] RenderMode m_RenderMode;
        [SerializeField] Camera m_Camera;
        [SerializeField] float m_PlaneDistance = 100f, m_ScaleFactor = 1f;
        [SerializeField] int m_SortingOrder;

        public RenderMode renderMode { get => m_RenderMode; set { m_RenderMode = value; UpdateRoot(); } }
        public Camera worldCamera { get => m_Camera; set { m_Camera = value; UpdateRoot(); } }
        public float scaleFactor { get => isRootCanvas ? m_ScaleFactor : rootCanvas.scaleFactor; set { m_ScaleFactor = value; UpdateRoot(); } }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        public bool isRootCanvas => rootCanvas == this;
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c != null) root = c; }
                return root;
            }
        }
        public Rect pixelRect => m_RenderMode == RenderMode.ScreenSpaceCamera && m_Camera != null ? m_Camera.pixelRect : new Rect(0f, 0f, Screen.width, Screen.height);
        // The camera the graphic raycaster sees this canvas through: none for overlay (screen pixels are world units).
        internal Camera eventCamera
        {
            get
            {
                Canvas r = rootCanvas;
                if (r.m_RenderMode == RenderMode.ScreenSpaceOverlay || (r.m_RenderMode == RenderMode.ScreenSpaceCamera && r.m_Camera == null)) return null;
                return r.m_Camera != null ? r.m_Camera : Camera.main;
            }
        }

        public static void ForceUpdateCanvases() => UpdateRoots();
        internal static void UpdateRoots() { foreach (var c in FindObjectsOfType<Canvas>()) if (c.enabled) c.UpdateRoot(); }
        void OnEnable() => UpdateRoot();

        // A root screen-space canvas covers the screen: overlay in pixels around the screen centre, camera mode at planeDistance in front of its camera.
        internal void UpdateRoot()
        {
            if (gameObject == null || m_RenderMode == RenderMode.WorldSpace || !isRootCanvas) return;
            var scaler = GetComponent<CanvasScaler>();
            // ComputeScaleFactor is called only here, so a scaled canvas picks up a new screen
            // size only when UpdateRoot runs again (on enable, on a setter here or on the scaler,
            // or through ForceUpdateCanvases), unlike Unity, where the canvas and its scaler
            // follow screen changes every frame.
            if (scaler != null && scaler.enabled) m_ScaleFactor = scaler.ComputeScaleFactor();
            float s = m_ScaleFactor > 0f ? m_ScaleFactor : 1f;
            var rt = (RectTransform)transform;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width / s, Screen.height / s);
            Camera cam = m_RenderMode == RenderMode.ScreenSpaceCamera ? m_Camera : null;
            if (cam == null)
            {
                rt.rotation = Quaternion.identity;
                rt.localScale = new Vector3(s, s, s);
                rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
                return;
            }
            float worldHeight = cam.orthographic ? 2f * cam.orthographicSize : 2f * m_PlaneDistance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float k = worldHeight / Screen.height * s;
            rt.rotation = cam.transform.rotation;
            rt.localScale = new Vector3(k, k, k);
            rt.position = cam.transform.position + cam.transform.forward * m_PlaneDistance;
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] bool m_Interactable = true, m_BlocksRaycasts = true, m_IgnoreParentGroups;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
        public bool ignoreParentGroups { get => m_IgnoreParentGroups; set => m_IgnoreParentGroups = value; }
    }

    public static class RectTransformUtility
    {
        // Without a camera (overlay), world units are screen pixels and rays run along +z.
        internal static Ray ScreenPointToRay(Camera cam, Vector2 p) => cam != null ? cam.ScreenPointToRay(p) : new Ray(new Vector3(p.x, p.y, -100f), Vector3.forward);
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Ray ray = ScreenPointToRay(cam, screenPoint);
            if (!new Plane(rect.rotation * Vector3.back, rect.position).Raycast(ray, out float enter)) return false;
            worldPoint = ray.GetPoint(enter);
            return true;
        }
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 p) && rect.rect.Contains(p);
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        [SerializeField] ScaleMode m_UiScaleMode;
        [SerializeField] float m_ScaleFactor = 1f, m_MatchWidthOrHeight;
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] ScreenMatchMode m_ScreenMatchMode;

        public float matchWidthOrHeight { get => m_MatchWidthOrHeight; set { m_MatchWidthOrHeight = value; Apply(); } }

        void OnEnable() => Apply();
        void OnDisable() { var c = GetComponent<Canvas>(); if (c != null) c.scaleFactor = 1f; }
        void Apply() { var c = GetComponent<Canvas>(); if (c != null) c.UpdateRoot(); }

        internal float ComputeScaleFactor()
        {
            switch (m_UiScaleMode)
            {
                case ScaleMode.ScaleWithScreenSize:
                    float w = Screen.width / m_ReferenceResolution.x, h = Screen.height / m_ReferenceResolution.y;
                    if (m_ScreenMatchMode == ScreenMatchMode.Expand) return Mathf.Min(w, h);
                    if (m_ScreenMatchMode == ScreenMatchMode.Shrink) return Mathf.Max(w, h);
                    return Mathf.Pow(2f, Mathf.Lerp(Mathf.Log(w, 2f), Mathf.Log(h, 2f), m_MatchWidthOrHeight));
                // This always measures in points and has no fallback DPI: where Screen.dpi is 0 it
                // returns 0, which UpdateRoot then treats as 1. Unity's scaler lets the physical
                // unit be chosen and uses its fallback screen DPI (96 by default) when Screen.dpi
                // is 0.
                case ScaleMode.ConstantPhysicalSize: return Screen.dpi / 72f;
                default: return m_ScaleFactor;
            }
        }
    }

    // Both clip raycasts to their rectangle (Graphic.Raycast).
    public class Mask : UIBehaviour { }
    public class RectMask2D : UIBehaviour { }
}
