// Stand-in for the Unity engine: Camera with real projection maths; it draws no pixels, but each frame it
// "renders" (OnPreRender/OnPostRender, its target texture keeps the clear colour).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public struct RenderBuffer
    {
        internal RenderTexture m_texture;
    }

    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> s_cameras = new List<Camera>();
        float m_fieldOfView = 60f, m_orthographicSize = 5f, m_near = 0.3f, m_far = 1000f, m_aspect = -1f;

        public Camera() { s_cameras.Add(this); }

        public float fieldOfView { get => m_fieldOfView; set => m_fieldOfView = value; }
        public bool orthographic { get; set; }
        public float orthographicSize { get => m_orthographicSize; set => m_orthographicSize = value; }
        public float nearClipPlane { get => m_near; set => m_near = value; }
        public float farClipPlane { get => m_far; set => m_far = value; }
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
                Rect r = rect;
                return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
            }
        }
        public float aspect
        {
            get { if (m_aspect > 0f) return m_aspect; Rect p = pixelRect; return p.height > 0f ? p.width / p.height : 1f; }
            set => m_aspect = value;
        }

        static bool Live(Camera c) => !c.m_destroyed && c.m_gameObject != null && c.isActiveAndEnabled && !c.transform.root.gameObject.m_isAsset;
        static IEnumerable<Camera> LiveCameras() { s_cameras.RemoveAll(c => c.m_destroyed); return s_cameras.Where(Live); }

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main => LiveCameras().FirstOrDefault(c => c.CompareTag("MainCamera"));
        public static Camera[] allCameras => LiveCameras().OrderBy(c => c.depth).ToArray();

        // Camera space looks down -z, as Unity's (OpenGL) convention.
        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;
        public Matrix4x4 projectionMatrix => orthographic
            ? Matrix4x4.Ortho(-m_orthographicSize * aspect, m_orthographicSize * aspect, -m_orthographicSize, m_orthographicSize, m_near, m_far)
            : Matrix4x4.Perspective(m_fieldOfView, aspect, m_near, m_far);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(v.x, v.y, v.z, 1f);
            float w = clip.w != 0f ? clip.w : 1e-7f;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -v.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            // Unprojects the viewport point on the near and far planes, then takes the point at depth z between them.
            Matrix4x4 inv = projectionMatrix.inverse;
            float x = position.x * 2f - 1f, y = position.y * 2f - 1f;
            Vector3 a = inv.MultiplyPoint(new Vector3(x, y, -1f)), b = inv.MultiplyPoint(new Vector3(x, y, 1f));
            float t = Mathf.Approximately(b.z, a.z) ? 0f : (-position.z - a.z) / (b.z - a.z);
            return cameraToWorldMatrix.MultiplyPoint3x4(Vector3.LerpUnclamped(a, b, t));
        }
        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
        }
        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, m_near));
            Vector3 far = ViewportToWorldPoint(new Vector3(position.x, position.y, m_near + 1f));
            return new Ray(near, far - near);
        }
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

        /// <summary>
        /// The depth buffer argument is ignored here; Unity renders into both the given colour and
        /// depth buffers.
        /// </summary>
        public void SetTargetBuffers(RenderBuffer colorBuffer, RenderBuffer depthBuffer) => targetTexture = colorBuffer.m_texture;

        /// <summary>Renders now: OnPreRender and OnPostRender reach the scripts on the camera; the target keeps the clear colour.</summary>
        public void Render()
        {
            // Only OnPreRender and OnPostRender are sent in this stub; in the built-in pipeline
            // Unity also sends messages such as OnPreCull and OnRenderImage to scripts on the
            // camera.
            SendToScripts("OnPreRender");
            // A skybox camera leaves the flat background colour here, whereas Unity draws the
            // skybox; Depth and Nothing leave the target unchanged.
            if (targetTexture != null && (clearFlags == CameraClearFlags.SolidColor || clearFlags == CameraClearFlags.Skybox))
                targetTexture.clearColor = backgroundColor;
            SendToScripts("OnPostRender");
        }
        void SendToScripts(string message)
        {
            foreach (var mb in m_gameObject.GetComponents<MonoBehaviour>())
                if (mb.isActiveAndEnabled) Engine.SendMessageTo(mb, message);
        }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            Engine.AfterLateUpdate += () => { foreach (var c in allCameras) if (Live(c)) c.Render(); };
            Engine.OnReset += () => { s_cameras.Clear(); RenderSettings.Reset(); Shader.Reset(); };
        }
    }
}
