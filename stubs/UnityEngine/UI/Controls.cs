// Stand-in for the Unity engine: UnityEngine.UI controls (Selectable, Button, Toggle, ToggleGroup, Slider, InputField, Dropdown, ScrollRect).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// There are no transitions here: targetGraphic is only stored, unlike Unity, whose Selectable
    /// tints it, swaps its sprite or animates it as the control becomes highlighted, pressed,
    /// selected or disabled. There is no move handler either, so arrow keys or a gamepad never
    /// shift the selection.
    /// </summary>
    public class Selectable : UIBehaviour, IPointerDownHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        // Interactable unless a CanvasGroup above (up to one that ignores its parents) says otherwise.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.interactable) return false;
                    if (g.ignoreParentGroups) return true;
                }
            return true;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
        protected bool MayUse(PointerEventData eventData) => eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable();
    }

    /// <summary>
    /// Only a left-button click presses it. There is no submit handler, unlike Unity's Button,
    /// which also fires onClick when the event system sends Submit while it is selected.
    /// </summary>
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
        public virtual void OnPointerClick(PointerEventData eventData) { if (MayUse(eventData)) m_OnClick.Invoke(); }
    }

    /// <summary>
    /// Like Button, it flips on a left click only. There is no submit handler, unlike Unity's
    /// Toggle, which also flips on Submit.
    /// </summary>
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        /// <summary>
        /// The stub never changes this, unlike Unity, whose Toggle fades this graphic's alpha to 1
        /// or 0 to match isOn.
        /// </summary>
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] ToggleGroup m_Group;
        [SerializeField] bool m_IsOn;

        public ToggleGroup group { get => m_Group; set { m_Group = value; if (IsActive()) SetToggleGroup(m_Group, true); } }
        public bool isOn { get => m_IsOn; set => Set(value); }

        void OnEnable() => SetToggleGroup(m_Group, false);
        void OnDisable() => SetToggleGroup(null, false);

        void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            ToggleGroup old = m_Group;
            if (m_Group != null) m_Group.UnregisterToggle(this);
            if (setMemberValue) m_Group = newGroup;
            if (newGroup != null && IsActive()) newGroup.RegisterToggle(this);
            if (newGroup != null && newGroup != old && m_IsOn && IsActive()) newGroup.NotifyToggleOn(this);
        }

        // In an active group, the last toggle on stays on unless the group allows switching off; turning one on turns the others off.
        void Set(bool value)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && IsActive() && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
            {
                m_IsOn = true;
                m_Group.NotifyToggleOn(this);
            }
            onValueChanged.Invoke(m_IsOn);
        }

        public virtual void OnPointerClick(PointerEventData eventData) { if (MayUse(eventData)) isOn = !isOn; }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] bool m_AllowSwitchOff;
        [NonSerialized] readonly List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }
        public void NotifyToggleOn(Toggle toggle)
        {
            if (toggle == null || !m_Toggles.Contains(toggle)) throw new ArgumentException(string.Format("Toggle {0} is not part of ToggleGroup {1}", toggle, this));
            foreach (var t in m_Toggles.ToArray()) if (t != toggle) t.isOn = false;
        }
        public void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
        public void UnregisterToggle(Toggle toggle) => m_Toggles.Remove(toggle);
        public bool AnyTogglesOn() => m_Toggles.Any(t => t.isOn);
        public IEnumerable<Toggle> ActiveToggles() => m_Toggles.Where(t => t.isOn);
    }

    /// <summary>
    /// There is no move handler, so arrow keys or a gamepad don't step the value, unlike Unity's
    /// Slider.
    /// </summary>
    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] RectTransform m_FillRect, m_HandleRect;
        [SerializeField] Direction m_Direction;
        [SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();
        [NonSerialized] Vector2 m_Offset;

        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value); UpdateVisuals(); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); UpdateVisuals(); } }
        public float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value); }
        public float normalizedValue
        {
            get => Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value);
            set => this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value);
        }
        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        int Axis => m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1;
        bool Reverse => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;

        void OnEnable() { m_Value = Clamp(m_Value); UpdateVisuals(); }

        float Clamp(float v)
        {
            v = Mathf.Clamp(v, m_MinValue, m_MaxValue);
            return m_WholeNumbers ? Mathf.Round(v) : v;
        }
        void Set(float input)
        {
            float v = Clamp(input);
            if (m_Value == v) return;
            m_Value = v;
            UpdateVisuals();
            m_OnValueChanged.Invoke(v);
        }

        // The fill stretches from the start to the value, the handle sits at the value (anchors in the parent).
        void UpdateVisuals()
        {
            float n = Reverse ? 1f - normalizedValue : normalizedValue;
            if (m_FillRect != null)
            {
                Vector2 min = Vector2.zero, max = Vector2.one;
                if (Reverse) min[Axis] = n; else max[Axis] = n;
                m_FillRect.anchorMin = min; m_FillRect.anchorMax = max;
            }
            if (m_HandleRect != null)
            {
                Vector2 min = Vector2.zero, max = Vector2.one;
                min[Axis] = max[Axis] = n;
                m_HandleRect.anchorMin = min; m_HandleRect.anchorMax = max;
            }
        }

        // The value follows the pointer along the handle's (or fill's) parent rectangle; a press on the handle keeps its offset.
        void UpdateDrag(PointerEventData eventData, Camera cam)
        {
            // When neither handle nor fill is set, this falls back to the slider's own rectangle.
            // Unity's Slider ignores the press or drag in that case.
            RectTransform area = (m_HandleRect != null ? m_HandleRect.parent : m_FillRect != null ? m_FillRect.parent : transform) as RectTransform;
            if (area == null || area.rect.size[Axis] <= 0f) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(area, eventData.position, cam, out Vector2 local)) return;
            local -= area.rect.position;
            float v = Mathf.Clamp01((local - m_Offset)[Axis] / area.rect.size[Axis]);
            normalizedValue = Reverse ? 1f - v : v;
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!MayUse(eventData)) return;
            base.OnPointerDown(eventData);
            m_Offset = Vector2.zero;
            if (m_HandleRect != null && RectTransformUtility.RectangleContainsScreenPoint(m_HandleRect, eventData.position, eventData.enterEventCamera)
                && RectTransformUtility.ScreenPointToLocalPointInRectangle(m_HandleRect, eventData.position, eventData.pressEventCamera, out Vector2 inHandle))
                m_Offset = inHandle;
            else UpdateDrag(eventData, eventData.pressEventCamera);
        }
        public virtual void OnDrag(PointerEventData eventData) { if (MayUse(eventData)) UpdateDrag(eventData, eventData.pressEventCamera); }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) => eventData.useDragThreshold = false;
    }

    public class InputField : Selectable
    {
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [SerializeField] Text m_TextComponent;
        [SerializeField] Graphic m_Placeholder;
        [SerializeField] string m_Text = "";
        [SerializeField] int m_CharacterLimit;
        [SerializeField] LineType m_LineType;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [NonSerialized] bool m_Focused;

        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; UpdateLabel(); } }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public bool isFocused => m_Focused;
        public string text { get => m_Text; set => SetText(value); }

        void SetText(string value)
        {
            value = value ?? "";
            if (m_LineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\r", "");
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (value == m_Text) return;
            m_Text = value;
            m_OnValueChanged.Invoke(m_Text);
            UpdateLabel();
        }
        void UpdateLabel()
        {
            if (m_TextComponent != null) m_TextComponent.text = m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0;
        }

        void OnEnable() => UpdateLabel();
        void OnDisable() => DeactivateInputField();
        /// <summary>
        /// Focus starts at once and needs no text component. Unity needs a text component with a
        /// font and sets isFocused only at its next LateUpdate.
        /// </summary>
        public void ActivateInputField() { if (IsActive() && IsInteractable()) m_Focused = true; }
        /// <summary>Ends editing: onEndEdit hears the text.</summary>
        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            m_OnEndEdit.Invoke(m_Text);
        }
        public override void OnSelect(BaseEventData eventData) => ActivateInputField();
        public override void OnDeselect(BaseEventData eventData) => DeactivateInputField();

        /// <summary>
        /// Stand-in only (not a Unity API): keystrokes as the keyboard gives them. Focuses the field, then each character is added
        /// (within characterLimit) with onValueChanged; '\b' deletes the last one; '\n' ends a single-line or submit field (onEndEdit).
        /// </summary>
        public void SimulateTyping(string keys)
        {
            if (!m_Focused)
            {
                if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject) EventSystem.current.SetSelectedGameObject(gameObject);
                ActivateInputField();
            }
            foreach (char c in keys)
            {
                if (!m_Focused) return;
                if (c == '\b') { if (m_Text.Length > 0) SetText(m_Text.Substring(0, m_Text.Length - 1)); }
                else if (c == '\n' && m_LineType != LineType.MultiLineNewline) DeactivateInputField();
                else if (m_CharacterLimit == 0 || m_Text.Length < m_CharacterLimit) SetText(m_Text + c);
            }
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData : IInstantiateCopy
        {
            [SerializeField] string m_Text;
            [SerializeField] Sprite m_Image;
            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }
            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
            object IInstantiateCopy.CopyForInstantiate(Func<object, object> copy) => new OptionData(m_Text, (Sprite)copy(m_Image));
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        [SerializeField] Text m_CaptionText;
        [SerializeField] Image m_CaptionImage;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        /// <summary>Choosing an item of the open list sets this (the stand-in opens no list: the player sets it).</summary>
        public int value
        {
            get => m_Value;
            set
            {
                if (value == m_Value || m_Options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                RefreshShownValue();
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        void Start() => RefreshShownValue();
        /// <summary>The caption shows the chosen option.</summary>
        public void RefreshShownValue()
        {
            OptionData shown = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)] : new OptionData();
            if (m_CaptionText != null) m_CaptionText.text = shown.text ?? "";
            if (m_CaptionImage != null) { m_CaptionImage.sprite = shown.image; m_CaptionImage.enabled = shown.image != null; }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        [SerializeField] RectTransform m_Content, m_Viewport;
        [SerializeField] bool m_Horizontal = true, m_Vertical = true, m_Inertia = true;
        [SerializeField] MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] float m_Elasticity = 0.1f, m_DecelerationRate = 0.135f, m_ScrollSensitivity = 1f;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        [NonSerialized] Vector2 m_PointerStart, m_ContentStart, m_Velocity, m_PrevPosition;
        [NonSerialized] bool m_Dragging;

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
        }
        public float horizontalNormalizedPosition { get => GetNormalized(0); set => SetNormalized(value, 0); }
        public float verticalNormalizedPosition { get => GetNormalized(1); set => SetNormalized(value, 1); }

        RectTransform ViewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;
        Bounds ViewBounds { get { Rect r = ViewRect.rect; return new Bounds(r.center, r.size); } }

        // The content's corners in the view's space, grown to the view's size (about the content's pivot) when smaller.
        Bounds ContentBounds()
        {
            if (m_Content == null) return new Bounds();
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            Matrix4x4 toView = ViewRect.worldToLocalMatrix;
            var b = new Bounds(toView.MultiplyPoint3x4(corners[0]), Vector3.zero);
            for (int i = 1; i < 4; i++) b.Encapsulate(toView.MultiplyPoint3x4(corners[i]));
            Vector3 size = b.size, centre = b.center, view = ViewBounds.size;
            for (int i = 0; i < 2; i++)
                if (view[i] > size[i]) { centre[i] -= (view[i] - size[i]) * (m_Content.pivot[i] - 0.5f); size[i] = view[i]; }
            return new Bounds(centre, size);
        }

        Vector2 CalculateOffset(Vector2 delta)
        {
            Vector2 offset = Vector2.zero;
            if (m_MovementType == MovementType.Unrestricted) return offset;
            Bounds cb = ContentBounds(), vb = ViewBounds;
            Vector2 min = (Vector2)cb.min + delta, max = (Vector2)cb.max + delta;
            for (int i = 0; i < 2; i++)
            {
                if (i == 0 ? !m_Horizontal : !m_Vertical) continue;
                if (min[i] > vb.min[i]) offset[i] = vb.min[i] - min[i];
                else if (max[i] < vb.max[i]) offset[i] = vb.max[i] - max[i];
            }
            return offset;
        }

        float GetNormalized(int axis)
        {
            Bounds cb = ContentBounds(), vb = ViewBounds;
            if (cb.size[axis] <= vb.size[axis]) return vb.min[axis] > cb.min[axis] ? 1f : 0f;
            return (vb.min[axis] - cb.min[axis]) / (cb.size[axis] - vb.size[axis]);
        }
        void SetNormalized(float value, int axis)
        {
            if (m_Content == null) return;
            Bounds cb = ContentBounds(), vb = ViewBounds;
            float target = vb.min[axis] - value * (cb.size[axis] - vb.size[axis]);
            Vector2 p = m_Content.anchoredPosition;
            p[axis] += target - cb.min[axis];
            if (Mathf.Abs(p[axis] - m_Content.anchoredPosition[axis]) <= 0.01f) return;
            m_Content.anchoredPosition = p;
            m_Velocity[axis] = 0f;
        }

        void SetContentPosition(Vector2 p)
        {
            if (!m_Horizontal) p.x = m_Content.anchoredPosition.x;
            if (!m_Vertical) p.y = m_Content.anchoredPosition.y;
            m_Content.anchoredPosition = p;
        }
        static float RubberDelta(float over, float viewSize) => (1f - 1f / (Mathf.Abs(over) * 0.55f / viewSize + 1f)) * viewSize * Mathf.Sign(over);
        bool MayDrag(PointerEventData d) => d.button == PointerEventData.InputButton.Left && IsActive() && m_Content != null;

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) m_Velocity = Vector2.zero; }
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(ViewRect, eventData.position, eventData.pressEventCamera, out m_PointerStart);
            m_ContentStart = m_Content.anchoredPosition;
            m_Dragging = true;
        }
        public virtual void OnEndDrag(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) m_Dragging = false; }
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || !MayDrag(eventData)) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(ViewRect, eventData.position, eventData.pressEventCamera, out Vector2 local)) return;
            Vector2 pos = m_ContentStart + (local - m_PointerStart);
            Vector2 offset = CalculateOffset(pos - m_Content.anchoredPosition);
            pos += offset;
            if (m_MovementType == MovementType.Elastic)
                for (int i = 0; i < 2; i++) if (offset[i] != 0f) pos[i] -= RubberDelta(offset[i], ViewBounds.size[i]);
            SetContentPosition(pos);
        }
        public virtual void OnScroll(PointerEventData eventData)
        {
            if (!IsActive() || m_Content == null) return;
            Vector2 delta = eventData.scrollDelta;
            delta.y *= -1f;
            if (m_Vertical && !m_Horizontal) { if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x; delta.x = 0f; }
            if (m_Horizontal && !m_Vertical) { if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y; delta.y = 0f; }
            Vector2 pos = m_Content.anchoredPosition + delta * m_ScrollSensitivity;
            if (m_MovementType == MovementType.Clamped) pos += CalculateOffset(pos - m_Content.anchoredPosition);
            SetContentPosition(pos);
        }

        // Inertia, the elastic spring back and the clamp; onValueChanged hears every move of the content.
        void LateUpdate()
        {
            if (m_Content == null) return;
            float dt = Time.unscaledDeltaTime;
            Vector2 offset = CalculateOffset(Vector2.zero);
            if (!m_Dragging && (offset != Vector2.zero || m_Velocity != Vector2.zero))
            {
                Vector2 pos = m_Content.anchoredPosition;
                for (int i = 0; i < 2; i++)
                {
                    if (m_MovementType == MovementType.Elastic && offset[i] != 0f)
                    {
                        float speed = m_Velocity[i];
                        pos[i] = Mathf.SmoothDamp(pos[i], pos[i] + offset[i], ref speed, m_Elasticity, Mathf.Infinity, dt);
                        m_Velocity[i] = Mathf.Abs(speed) < 1f ? 0f : speed;
                    }
                    else if (m_Inertia)
                    {
                        m_Velocity[i] *= Mathf.Pow(m_DecelerationRate, dt);
                        if (Mathf.Abs(m_Velocity[i]) < 1f) m_Velocity[i] = 0f;
                        pos[i] += m_Velocity[i] * dt;
                    }
                    else m_Velocity[i] = 0f;
                }
                if (m_MovementType == MovementType.Clamped) pos += CalculateOffset(pos - m_Content.anchoredPosition);
                SetContentPosition(pos);
            }
            if (m_Dragging && m_Inertia && dt > 0f) m_Velocity = Vector2.Lerp(m_Velocity, (m_Content.anchoredPosition - m_PrevPosition) / dt, dt * 10f);
            // Here only a change of anchoredPosition calls onValueChanged, unlike Unity, which
            // also calls it when the view or content bounds change and updates its scrollbars at
            // the same point.
            if (m_Content.anchoredPosition != m_PrevPosition)
            {
                m_PrevPosition = m_Content.anchoredPosition;
                m_OnValueChanged.Invoke(normalizedPosition);
            }
        }
    }
}
