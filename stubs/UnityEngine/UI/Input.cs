// Stand-in for the Unity engine: Input (keys, mouse, axes, touches) fed by InputSimulation, a stand-in-only injection API.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    /// <summary>
    /// Unity's Touch also reports deltaTime, pressure, radius, type and raw position, but only
    /// these fields exist here.
    /// </summary>
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>(), s_keysDown = new HashSet<KeyCode>(), s_keysUp = new HashSet<KeyCode>();
        internal static readonly bool[] s_buttons = new bool[3], s_down = new bool[3], s_up = new bool[3];
        internal static Vector3 s_mouse, s_prevMouse, s_mouseDelta;
        internal static Vector2 s_scroll;
        internal static readonly List<Touch> s_touches = new List<Touch>();
        static readonly float[] s_smooth = new float[2];

        public static bool simulateMouseWithTouches { get; set; } = true;
        public static bool GetKey(KeyCode key) => key >= KeyCode.Mouse0 ? GetMouseButton(key - KeyCode.Mouse0) : s_keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => key >= KeyCode.Mouse0 ? GetMouseButtonDown(key - KeyCode.Mouse0) : s_keysDown.Contains(key);
        public static bool GetKeyUp(KeyCode key) => key >= KeyCode.Mouse0 ? GetMouseButtonUp(key - KeyCode.Mouse0) : s_keysUp.Contains(key);
        public static bool GetMouseButton(int button) => button >= 0 && button < 3 && s_buttons[button];
        public static bool GetMouseButtonDown(int button) => button >= 0 && button < 3 && s_down[button];
        public static bool GetMouseButtonUp(int button) => button >= 0 && button < 3 && s_up[button];
        public static Vector3 mousePosition => s_mouse;
        public static Vector2 mouseScrollDelta => s_scroll;
        public static int touchCount => s_touches.Count;
        public static Touch[] touches => s_touches.ToArray();
        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= s_touches.Count) throw new ArgumentException("Index out of bounds.");
            return s_touches[index];
        }

        // The default input manager: Horizontal/Vertical from arrows and WASD (sensitivity and gravity 3, snap), mouse axes at sensitivity 0.1.
        public static float GetAxis(string axisName)
        {
            // Only these five axes are defined, and the keyboard alone drives Horizontal and
            // Vertical. Unity's default input manager also feeds those two from joysticks and
            // defines buttons such as Fire1, Jump, Submit and Cancel. Asking for any of those here
            // throws.
            switch (axisName)
            {
                case "Horizontal": return s_smooth[0];
                case "Vertical": return s_smooth[1];
                case "Mouse X": return s_mouseDelta.x * 0.1f;
                case "Mouse Y": return s_mouseDelta.y * 0.1f;
                case "Mouse ScrollWheel": return s_scroll.y * 0.1f;
            }
            throw new ArgumentException("Input Axis " + axisName + " is not setup.\n To change the input settings use: Edit -> Settings -> Input");
        }
        static float KeyAxis(int axis) => axis == 0
            ? (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1f : 0f) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1f : 0f)
            : (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1f : 0f) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1f : 0f);

        internal static void BeginFrame()
        {
            s_keysDown.Clear(); s_keysUp.Clear();
            Array.Clear(s_down, 0, 3); Array.Clear(s_up, 0, 3);
            s_scroll = Vector2.zero;
            s_prevMouse = s_mouse;
            s_touches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < s_touches.Count; i++) { var t = s_touches[i]; t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero; s_touches[i] = t; }
        }
        internal static void EndFrame()
        {
            // Mouse X and Mouse Y here come from the change in mousePosition over the frame, so
            // they read zero whenever the position is unchanged. Unity reads the device's own
            // movement, which keeps reporting while the cursor is locked.
            s_mouseDelta = s_mouse - s_prevMouse;
            for (int i = 0; i < 2; i++)
            {
                float target = KeyAxis(i), c = s_smooth[i];
                if (target != 0f && c != 0f && Mathf.Sign(target) != Mathf.Sign(c)) c = 0f;
                s_smooth[i] = Mathf.MoveTowards(c, target, 3f * Time.unscaledDeltaTime);
            }
        }
        internal static void SetButton(int b, bool pressed)
        {
            if (s_buttons[b] == pressed) return;
            s_buttons[b] = pressed;
            (pressed ? s_down : s_up)[b] = true;
        }
        internal static void Clear()
        {
            s_keys.Clear(); Array.Clear(s_buttons, 0, 3); BeginFrame(); s_touches.Clear();
            s_mouse = s_prevMouse = s_mouseDelta = Vector3.zero; s_smooth[0] = s_smooth[1] = 0f; simulateMouseWithTouches = true;
        }
    }

    /// <summary>
    /// Stand-in only (not a Unity API): input for the player and the tests. Calls queue up and go live at the next frame's start,
    /// in order; an event on a key, button, finger or the mouse position already changed in that frame waits for the frame after,
    /// so Down/Up flags last exactly one frame and a press, moves and release make a drag.
    /// </summary>
    public static class InputSimulation
    {
        // Each event names the channels that hold it back when already changed this frame, and those it marks as changed.
        static readonly List<(string[] blocks, string[] marks, Action apply)> s_queue = new List<(string[], string[], Action)>();
        static int s_mouseFinger = -1;
        static (float time, Vector2 pos, int count) s_lastTap;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            Engine.BeforeUpdate += Frame;
            Engine.OnReset += () => { lock (s_queue) s_queue.Clear(); s_mouseFinger = -1; s_lastTap = default; Input.Clear(); EventSystem.ResetAll(); UI.Graphic.s_defaultMaterial = null; };
        }

        static void Enqueue(string blocks, Action apply, string marks = null) { lock (s_queue) s_queue.Add((blocks.Split('|'), (marks ?? blocks).Split('|'), apply)); }
        /// <summary>True while queued input has not gone live yet.</summary>
        public static bool Pending { get { lock (s_queue) return s_queue.Count > 0; } }

        public static void PressKey(KeyCode key) => Enqueue("k" + key, () => { if (Input.s_keys.Add(key)) Input.s_keysDown.Add(key); });
        public static void ReleaseKey(KeyCode key) => Enqueue("k" + key, () => { if (Input.s_keys.Remove(key)) Input.s_keysUp.Add(key); });
        public static void TapKey(KeyCode key) { PressKey(key); ReleaseKey(key); }

        public static void SetMousePosition(Vector2 position) => Enqueue("mp", () => Input.s_mouse = position);
        public static void PressMouseButton(int button = 0) => Enqueue("mb" + button, () => Input.SetButton(button, true), "mb" + button + "|mp");
        public static void ReleaseMouseButton(int button = 0) => Enqueue("mb" + button + "|mp", () => Input.SetButton(button, false));
        public static void Click(Vector2 position, int button = 0) { SetMousePosition(position); PressMouseButton(button); ReleaseMouseButton(button); }
        /// <summary>Mouse wheel for one frame (y > 0: away from the user).</summary>
        public static void Scroll(Vector2 delta) => Enqueue("sc", () => Input.s_scroll += delta);

        public static void BeginTouch(int fingerId, Vector2 position) => Enqueue("t" + fingerId, () =>
        {
            float now = Time.unscaledTime;
            int taps = now - s_lastTap.time < 0.5f && (position - s_lastTap.pos).magnitude < 30f ? s_lastTap.count + 1 : 1;
            s_lastTap = (now, position, taps);
            if (Input.simulateMouseWithTouches && Input.s_touches.Count == 0) { s_mouseFinger = fingerId; Input.s_mouse = position; Input.SetButton(0, true); }
            Input.s_touches.RemoveAll(t => t.fingerId == fingerId);
            Input.s_touches.Add(new Touch { fingerId = fingerId, position = position, phase = TouchPhase.Began, tapCount = taps });
        });
        public static void MoveTouch(int fingerId, Vector2 position) => Enqueue("t" + fingerId, () => Touched(fingerId, t =>
        {
            t.deltaPosition = position - t.position; t.position = position;
            if (t.deltaPosition != Vector2.zero) t.phase = TouchPhase.Moved;
            if (fingerId == s_mouseFinger) Input.s_mouse = position;
            return t;
        }));
        public static void EndTouch(int fingerId, bool canceled = false) => Enqueue("t" + fingerId, () => Touched(fingerId, t =>
        {
            t.phase = canceled ? TouchPhase.Canceled : TouchPhase.Ended;
            if (fingerId == s_mouseFinger) { Input.SetButton(0, false); s_mouseFinger = -1; }
            return t;
        }));
        public static void Tap(Vector2 position, int fingerId = 0) { BeginTouch(fingerId, position); EndTouch(fingerId); }
        static void Touched(int fingerId, Func<Touch, Touch> change)
        {
            int i = Input.s_touches.FindIndex(t => t.fingerId == fingerId);
            if (i >= 0) Input.s_touches[i] = change(Input.s_touches[i]);
        }

        /// <summary>Types into the focused InputField after this frame's pointer events, as InputField.SimulateTyping does ('\n' submits, '\b' deletes).</summary>
        public static void TypeText(string text) => Enqueue("tx", () => EventSystem.s_typed.Add(text));

        static void Frame()
        {
            Input.BeginFrame();
            var now = new List<Action>();
            lock (s_queue)
            {
                var used = new HashSet<string>();
                int n = 0;
                while (n < s_queue.Count && !Array.Exists(s_queue[n].blocks, used.Contains))
                {
                    used.UnionWith(s_queue[n].marks);
                    now.Add(s_queue[n++].apply);
                }
                s_queue.RemoveRange(0, n);
            }
            foreach (var a in now) a();
            Input.EndFrame();
            Canvas.UpdateRoots();
            EventSystem.Process();
        }
    }
}
