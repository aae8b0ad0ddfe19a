// Stand-in for the Unity engine: UnityEngine.EventSystems (EventSystem with a standalone/touch input module and a graphic raycaster, event data, handlers, EventTrigger).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system passed in is dropped in this stub. Unity's BaseEventData keeps it and
        /// reads the selected object and the current input module through it, and it also has a
        /// used flag and Use(), which this stub lacks.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        GameObject m_pointerPress;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public GameObject pointerEnter { get; set; }
        public GameObject lastPress { get; private set; }
        public GameObject pointerPress { get => m_pointerPress; set { if (m_pointerPress == value) return; lastPress = m_pointerPress; m_pointerPress = value; } }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public List<GameObject> hovered = new List<GameObject>();
        public bool eligibleForClick { get; set; }
        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public float clickTime { get; set; }
        public int clickCount { get; set; }
        public bool useDragThreshold { get; set; }
        public bool dragging { get; set; }
        public InputButton button { get; set; }
        public Camera enterEventCamera => pointerCurrentRaycast.m_camera;
        public Camera pressEventCamera => pointerPressRaycast.m_camera;
        public bool IsPointerMoving() => delta.sqrMagnitude > 0f;
    }

    /// <summary>
    /// Unity's RaycastResult also holds the raycaster module, the world position and normal, the
    /// screen position and the sorting layer. This stub keeps only the camera and the root canvas.
    /// </summary>
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public float distance;
        public int depth, sortingOrder;
        internal Camera m_camera;
        internal Canvas m_root;
    }

    // Unity's ExecuteEvents: a handler is a component on the object implementing T (behaviours only while active and enabled).
    internal static class ExecuteEvents
    {
        static T[] Handlers<T>(GameObject go) where T : class =>
            go == null ? new T[0] : go.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToArray();
        public static bool Execute<T>(GameObject go, Action<T> f) where T : class, IEventSystemHandler
        {
            var hs = Handlers<T>(go);
            foreach (var h in hs)
            {
                try { f(h); } catch (Exception e) { Debug.LogException(e); }
            }
            return hs.Length > 0;
        }
        public static GameObject ExecuteHierarchy<T>(GameObject root, Action<T> f) where T : class, IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent) if (Execute(t.gameObject, f)) return t.gameObject;
            return null;
        }
        public static GameObject GetEventHandler<T>(GameObject root) where T : class, IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent) if (Handlers<T>(t.gameObject).Length > 0) return t.gameObject;
            return null;
        }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_systems = new List<EventSystem>();
        internal static readonly Dictionary<int, PointerEventData> s_pointers = new Dictionary<int, PointerEventData>();
        internal static readonly List<string> s_typed = new List<string>();
        [NonSerialized] GameObject m_selected;
        [NonSerialized] bool m_selecting;
        [SerializeField] int m_DragThreshold = 10;

        public static EventSystem current
        {
            get => s_systems.Count > 0 ? s_systems[0] : null;
            // Here null is ignored without a message, and a system not yet enabled is put at the
            // front and becomes current. Unity's setter only moves a system already in its list
            // and logs an error for null or any other system.
            set { if (value == null) return; s_systems.Remove(value); s_systems.Insert(0, value); }
        }
        public GameObject currentSelectedGameObject => m_selected;

        void OnEnable() => s_systems.Add(this);
        void OnDisable() => s_systems.Remove(this);
        internal static void ResetAll() { s_systems.Clear(); s_pointers.Clear(); s_typed.Clear(); }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_selecting) { Debug.LogError("Attempting to select " + selected + "while already selecting an object."); return; }
            m_selecting = true;
            if (selected != m_selected)
            {
                ExecuteEvents.Execute<IDeselectHandler>(m_selected, h => h.OnDeselect(pointer));
                m_selected = selected;
                ExecuteEvents.Execute<ISelectHandler>(m_selected, h => h.OnSelect(pointer));
            }
            m_selecting = false;
        }

        /// <summary>Whether the pointer (mouse left: -1, or a touch's fingerId) was over a UI object when input was last processed.</summary>
        public bool IsPointerOverGameObject() => IsPointerOverGameObject(-1);
        public bool IsPointerOverGameObject(int pointerId) => s_pointers.TryGetValue(pointerId, out var p) && p.pointerEnter != null;

        // ---- graphic raycaster: every active raycastTarget Graphic of each enabled canvas, topmost first ----
        internal static List<RaycastResult> Raycast(Vector2 screenPoint)
        {
            var hits = new List<RaycastResult>();
            int depth = 0;
            // Each enabled root canvas is hit-tested here whether or not it has a
            // GraphicRaycaster. In Unity a canvas takes pointer hits only through an enabled
            // GraphicRaycaster on it.
            foreach (var canvas in Object.FindObjectsOfType<Canvas>())
                if (canvas.enabled && canvas.isRootCanvas) Visit(canvas.transform, canvas, canvas.eventCamera, screenPoint, ref depth, hits);
            // Sorting layers are never compared in this order. Unity's raycast comparer ranks
            // results by sorting layer before it compares sorting order.
            hits.Sort((a, b) =>
                (a.m_camera == null) != (b.m_camera == null) ? (a.m_camera == null ? -1 : 1)
                : a.m_camera != null && b.m_camera != null && a.m_camera.depth != b.m_camera.depth ? b.m_camera.depth.CompareTo(a.m_camera.depth)
                : a.sortingOrder != b.sortingOrder ? b.sortingOrder.CompareTo(a.sortingOrder)
                : a.m_root != b.m_root && a.distance != b.distance ? a.distance.CompareTo(b.distance)
                : b.depth.CompareTo(a.depth));
            return hits;
        }

        static void Visit(Transform t, Canvas root, Camera cam, Vector2 sp, ref int depth, List<RaycastResult> hits)
        {
            GameObject go = t.gameObject;
            if (!go.activeInHierarchy) return;
            var nested = go.GetComponent<Canvas>();
            if (nested != null && !nested.enabled) return;
            var g = go.GetComponent<Graphic>();
            if (g != null && g.enabled)
            {
                int d = depth++;
                if (g.raycastTarget && g.Raycast(sp, cam))
                {
                    Vector3 fwd = t.forward;
                    float distance = 0f;
                    bool facing = Vector3.Dot(cam != null ? cam.transform.forward : Vector3.forward, fwd) > 0f;
                    if (cam != null)
                    {
                        Ray ray = cam.ScreenPointToRay(sp);
                        distance = Vector3.Dot(fwd, t.position - ray.origin) / Vector3.Dot(fwd, ray.direction);
                    }
                    if (facing && distance >= 0f)
                        hits.Add(new RaycastResult { gameObject = go, distance = distance, depth = d, sortingOrder = root.sortingOrder, m_camera = cam, m_root = root });
                }
            }
            for (int i = 0; i < t.childCount; i++) Visit(t.GetChild(i), root, cam, sp, ref depth, hits);
        }

        // ---- input module: mouse (pointer ids -1, -2, -3) or touches (fingerId), as Unity's StandaloneInputModule ----
        internal static void Process()
        {
            // Unlike Unity's StandaloneInputModule, nothing here sends UpdateSelected to the
            // selected object, and no Move, Submit or Cancel navigation events come from the input
            // axes and buttons.
            EventSystem es = current;
            if (es == null || !es.isActiveAndEnabled) { s_typed.Clear(); return; }
            if (Input.touchCount > 0)
            {
                foreach (var touch in Input.touches)
                {
                    bool pressed = touch.phase == TouchPhase.Began, released = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
                    var data = es.Pointer(touch.fingerId);
                    if (pressed) data.position = touch.position;
                    data.delta = pressed ? Vector2.zero : touch.position - data.position;
                    data.position = touch.position;
                    data.button = PointerEventData.InputButton.Left;
                    data.pointerCurrentRaycast = Raycast(data.position).FirstOrDefault();
                    es.ProcessPress(data, pressed, released, true);
                    if (!released) { es.ProcessMove(data); es.ProcessDrag(data); }
                    else s_pointers.Remove(touch.fingerId);
                }
            }
            else
            {
                Vector2 pos = Input.mousePosition;
                RaycastResult hit = Raycast(pos).FirstOrDefault();
                for (int b = 0; b < 3; b++)
                {
                    var data = es.Pointer(-1 - b);
                    data.delta = pos - data.position;
                    data.position = pos;
                    data.scrollDelta = Input.mouseScrollDelta;
                    data.button = (PointerEventData.InputButton)b;
                    data.pointerCurrentRaycast = hit;
                    es.ProcessPress(data, Input.GetMouseButtonDown(b), Input.GetMouseButtonUp(b), false);
                    if (b == 0) es.ProcessMove(data);
                    es.ProcessDrag(data);
                }
                var left = s_pointers[-1];
                if (left.scrollDelta.sqrMagnitude > 0f)
                    ExecuteEvents.ExecuteHierarchy<IScrollHandler>(ExecuteEvents.GetEventHandler<IScrollHandler>(hit.gameObject), h => h.OnScroll(left));
            }
            foreach (string text in s_typed.ToArray())
            {
                var field = Object.FindObjectsOfType<InputField>().FirstOrDefault(f => f.isFocused);
                if (field != null) field.SimulateTyping(text);
                else Debug.LogWarning("[Input] no focused InputField takes the typed text \"" + text + "\"");
            }
            s_typed.Clear();
        }

        PointerEventData Pointer(int id)
        {
            if (!s_pointers.TryGetValue(id, out var p)) s_pointers[id] = p = new PointerEventData(this) { pointerId = id, position = Input.mousePosition };
            return p;
        }

        void ProcessPress(PointerEventData data, bool pressed, bool released, bool touch)
        {
            GameObject over = data.pointerCurrentRaycast.gameObject;
            if (pressed)
            {
                data.eligibleForClick = true;
                data.delta = Vector2.zero;
                data.dragging = false;
                data.useDragThreshold = true;
                data.pressPosition = data.position;
                data.pointerPressRaycast = data.pointerCurrentRaycast;
                if (ExecuteEvents.GetEventHandler<ISelectHandler>(over) != m_selected) SetSelectedGameObject(null, data);
                if (touch && data.pointerEnter != over) HandleEnterExit(data, over);
                GameObject pressedGo = ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(over, h => h.OnPointerDown(data))
                    ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                float time = Time.unscaledTime;
                data.clickCount = pressedGo == data.lastPress && time - data.clickTime < 0.3f ? data.clickCount + 1 : 1;
                data.clickTime = time;
                data.pointerPress = pressedGo;
                data.rawPointerPress = over;
                data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
                if (data.pointerDrag != null) ExecuteEvents.Execute<IInitializePotentialDragHandler>(data.pointerDrag, h => h.OnInitializePotentialDrag(data));
            }
            if (released)
            {
                ExecuteEvents.Execute<IPointerUpHandler>(data.pointerPress, h => h.OnPointerUp(data));
                GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                if (data.pointerPress != null && data.pointerPress == clickHandler && data.eligibleForClick)
                    ExecuteEvents.Execute<IPointerClickHandler>(data.pointerPress, h => h.OnPointerClick(data));
                else if (data.pointerDrag != null && data.dragging)
                    ExecuteEvents.ExecuteHierarchy<IDropHandler>(over, h => h.OnDrop(data));
                data.eligibleForClick = false;
                data.pointerPress = null;
                data.rawPointerPress = null;
                if (data.pointerDrag != null && data.dragging) ExecuteEvents.Execute<IEndDragHandler>(data.pointerDrag, h => h.OnEndDrag(data));
                data.dragging = false;
                data.pointerDrag = null;
                if (touch) { ExecuteEvents.ExecuteHierarchy<IPointerExitHandler>(data.pointerEnter, h => h.OnPointerExit(data)); data.pointerEnter = null; }
                else if (over != data.pointerEnter) { HandleEnterExit(data, null); HandleEnterExit(data, over); }
            }
        }

        void ProcessMove(PointerEventData data) => HandleEnterExit(data, data.pointerCurrentRaycast.gameObject);

        void ProcessDrag(PointerEventData data)
        {
            // Unity also skips dragging while Cursor.lockState is Locked, but no such check is
            // made here.
            if (!data.IsPointerMoving() || data.pointerDrag == null) return;
            if (!data.dragging && (!data.useDragThreshold || (data.pressPosition - data.position).sqrMagnitude >= (float)m_DragThreshold * m_DragThreshold))
            {
                ExecuteEvents.Execute<IBeginDragHandler>(data.pointerDrag, h => h.OnBeginDrag(data));
                data.dragging = true;
            }
            if (!data.dragging) return;
            if (data.pointerPress != data.pointerDrag)
            {
                ExecuteEvents.Execute<IPointerUpHandler>(data.pointerPress, h => h.OnPointerUp(data));
                data.eligibleForClick = false;
                data.pointerPress = null;
                data.rawPointerPress = null;
            }
            ExecuteEvents.Execute<IDragHandler>(data.pointerDrag, h => h.OnDrag(data));
        }

        // Exit to the old object and its parents up to the common root, enter to the new one and its parents.
        static void HandleEnterExit(PointerEventData data, GameObject newEnter)
        {
            if (newEnter == null || data.pointerEnter == null)
            {
                foreach (var h in data.hovered.ToArray()) ExecuteEvents.Execute<IPointerExitHandler>(h, x => x.OnPointerExit(data));
                data.hovered.Clear();
                if (newEnter == null) { data.pointerEnter = null; return; }
            }
            if (data.pointerEnter == newEnter) return;
            Transform common = null;
            if (data.pointerEnter != null)
                for (Transform t = newEnter.transform; t != null && common == null; t = t.parent)
                    if (data.pointerEnter.transform.IsChildOf(t)) common = t;
            if (data.pointerEnter != null)
                for (Transform t = data.pointerEnter.transform; t != null && t != common; t = t.parent)
                {
                    ExecuteEvents.Execute<IPointerExitHandler>(t.gameObject, x => x.OnPointerExit(data));
                    data.hovered.Remove(t.gameObject);
                }
            data.pointerEnter = newEnter;
            for (Transform t = newEnter.transform; t != null && t != common; t = t.parent)
            {
                ExecuteEvents.Execute<IPointerEnterHandler>(t.gameObject, x => x.OnPointerEnter(data));
                data.hovered.Add(t.gameObject);
            }
        }
    }

    public enum EventTriggerType
    {
        PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, Scroll, UpdateSelected, Select, Deselect,
        Move, InitializePotentialDrag, BeginDrag, EndDrag, Submit, Cancel
    }

    /// <summary>
    /// Unity's EventTrigger also implements the update-selected, move, submit and cancel handlers.
    /// This one does not, so entries with UpdateSelected, Move, Submit or Cancel never fire.
    /// </summary>
    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler,
        IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler, IScrollHandler, ISelectHandler, IDeselectHandler
    {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }
        [Serializable]
        public class Entry : IInstantiateCopy
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
            object IInstantiateCopy.CopyForInstantiate(Func<object, object> copy) => new Entry { eventID = eventID, callback = (TriggerEvent)copy(callback) };
        }
        [SerializeField] List<Entry> m_Delegates;
        public List<Entry> triggers { get => m_Delegates ?? (m_Delegates = new List<Entry>()); set => m_Delegates = value; }

        void Fire(EventTriggerType id, BaseEventData data)
        {
            foreach (var e in triggers.ToArray()) if (e.eventID == id) e.callback?.Invoke(data);
        }
        public virtual void OnPointerEnter(PointerEventData eventData) => Fire(EventTriggerType.PointerEnter, eventData);
        public virtual void OnPointerExit(PointerEventData eventData) => Fire(EventTriggerType.PointerExit, eventData);
        public virtual void OnPointerDown(PointerEventData eventData) => Fire(EventTriggerType.PointerDown, eventData);
        public virtual void OnPointerUp(PointerEventData eventData) => Fire(EventTriggerType.PointerUp, eventData);
        public virtual void OnPointerClick(PointerEventData eventData) => Fire(EventTriggerType.PointerClick, eventData);
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) => Fire(EventTriggerType.InitializePotentialDrag, eventData);
        public virtual void OnBeginDrag(PointerEventData eventData) => Fire(EventTriggerType.BeginDrag, eventData);
        public virtual void OnDrag(PointerEventData eventData) => Fire(EventTriggerType.Drag, eventData);
        public virtual void OnEndDrag(PointerEventData eventData) => Fire(EventTriggerType.EndDrag, eventData);
        public virtual void OnDrop(PointerEventData eventData) => Fire(EventTriggerType.Drop, eventData);
        public virtual void OnScroll(PointerEventData eventData) => Fire(EventTriggerType.Scroll, eventData);
        public virtual void OnSelect(BaseEventData eventData) => Fire(EventTriggerType.Select, eventData);
        public virtual void OnDeselect(BaseEventData eventData) => Fire(EventTriggerType.Deselect, eventData);
    }

    /// <summary>Stand-in only (not a Unity API): where UI objects are on the screen, for the player's tap and drag commands.</summary>
    public static class UIHit
    {
        /// <summary>The screen point (pixels, origin bottom left) at the centre of a UI object's rectangle.</summary>
        public static Vector2 ScreenCenterOf(RectTransform rt)
        {
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            Vector3 centre = (corners[0] + corners[2]) * 0.5f;
            Canvas canvas = rt.GetComponentInParent<Canvas>();
            Camera cam = canvas != null ? canvas.eventCamera : null;
            return cam != null ? (Vector2)cam.WorldToScreenPoint(centre) : (Vector2)centre;
        }
    }
}
