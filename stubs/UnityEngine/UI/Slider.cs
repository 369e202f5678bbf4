// Stand-in for Unity's UnityEngine.UI.Slider: value clamped to min/max (whole numbers if asked) with onValueChanged; the fill and handle rects' anchors follow the value, and a press or drag sets it from the pointer.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    [RequireComponent(typeof(RectTransform))]
    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        enum Axis { Horizontal = 0, Vertical = 1 }

        [SerializeField] RectTransform m_FillRect;
        [SerializeField] RectTransform m_HandleRect;
        [Space] [SerializeField] Direction m_Direction = Direction.LeftToRight;
        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [Space] [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        protected Slider() { }

        public RectTransform fillRect { get { return m_FillRect; } set { m_FillRect = value; UpdateVisuals(); } }
        public RectTransform handleRect { get { return m_HandleRect; } set { m_HandleRect = value; UpdateVisuals(); } }
        public Direction direction { get { return m_Direction; } set { m_Direction = value; UpdateVisuals(); } }
        public float minValue { get { return m_MinValue; } set { if (m_MinValue != value) { m_MinValue = value; Set(m_Value); UpdateVisuals(); } } }
        public float maxValue { get { return m_MaxValue; } set { if (m_MaxValue != value) { m_MaxValue = value; Set(m_Value); UpdateVisuals(); } } }
        public bool wholeNumbers { get { return m_WholeNumbers; } set { if (m_WholeNumbers != value) { m_WholeNumbers = value; Set(m_Value); UpdateVisuals(); } } }
        public virtual float value { get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; } set { Set(value); } }
        public virtual void SetValueWithoutNotify(float input) { Set(input, false); }
        public float normalizedValue {
            get { return Mathf.Approximately(minValue, maxValue) ? 0 : Mathf.InverseLerp(minValue, maxValue, value); }
            set { this.value = Mathf.Lerp(minValue, maxValue, value); }
        }
        public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        Axis axis { get { return (m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft) ? Axis.Horizontal : Axis.Vertical; } }
        bool reverseValue { get { return m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom; } }

        protected override void OnEnable() {
            base.OnEnable();
            Set(m_Value, false);
            UpdateVisuals();
        }

        float ClampValue(float input) {
            float newValue = Mathf.Clamp(input, minValue, maxValue);
            if (wholeNumbers) newValue = Mathf.Round(newValue);
            return newValue;
        }

        protected virtual void Set(float input, bool sendCallback = true) {
            float newValue = ClampValue(input);
            if (m_Value == newValue) return;
            m_Value = newValue;
            UpdateVisuals();
            if (sendCallback) m_OnValueChanged.Invoke(newValue);
        }

        /// <summary>Sets the fill rect's and handle's anchors (or a filled image's amount) to the normalized value, as Unity does.</summary>
        void UpdateVisuals() {
            int a = (int)axis;
            if (m_FillRect != null) {
                var fillImage = m_FillRect.GetComponent<Image>();
                Vector2 anchorMin = Vector2.zero, anchorMax = Vector2.one;
                if (fillImage != null && fillImage.type == Image.Type.Filled) fillImage.fillAmount = normalizedValue;
                else if (reverseValue) anchorMin[a] = 1 - normalizedValue;
                else anchorMax[a] = normalizedValue;
                m_FillRect.anchorMin = anchorMin;
                m_FillRect.anchorMax = anchorMax;
            }
            if (m_HandleRect != null) {
                Vector2 anchorMin = Vector2.zero, anchorMax = Vector2.one;
                anchorMin[a] = anchorMax[a] = reverseValue ? (1 - normalizedValue) : normalizedValue;
                m_HandleRect.anchorMin = anchorMin;
                m_HandleRect.anchorMax = anchorMax;
            }
        }

        bool MayDrag(PointerEventData eventData) { return IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left; }

        /// <summary>The value under the pointer, from the stand-in's estimate of where the slider lies on screen.</summary>
        void UpdateDrag(PointerEventData eventData) {
            var rt = rectTransform;
            if (rt == null) return;
            var screenRect = StandIn.Pointer.ScreenRect(gameObject);
            int a = (int)axis;
            if (screenRect.size[a] <= 0) return;
            float val = Mathf.Clamp01((eventData.position[a] - screenRect.min[a]) / screenRect.size[a]);
            normalizedValue = reverseValue ? 1f - val : val;
        }
        RectTransform rectTransform { get { return transform as RectTransform; } }

        /// <summary>
        /// Here a press always jumps the value to the pointer. Unity skips the jump when the press
        /// lands on the handle and keeps that grab offset for the drag that follows.
        /// </summary>
        public override void OnPointerDown(PointerEventData eventData) {
            if (!MayDrag(eventData)) return;
            base.OnPointerDown(eventData);
            UpdateDrag(eventData);
        }
        public virtual void OnDrag(PointerEventData eventData) {
            if (!MayDrag(eventData)) return;
            UpdateDrag(eventData);
        }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }

        public override void OnMove(AxisEventData eventData) {
            if (!IsActive() || !IsInteractable()) { base.OnMove(eventData); return; }
            float step = wholeNumbers ? 1 : (maxValue - minValue) * 0.1f;
            switch (eventData.moveDir) {
                // Here the value steps along the slider's axis even when navigation names a
                // neighbour in that direction. Unity moves selection to that neighbour instead.
                case MoveDirection.Left: if (axis == Axis.Horizontal) Set(reverseValue ? value + step : value - step); else base.OnMove(eventData); break;
                case MoveDirection.Right: if (axis == Axis.Horizontal) Set(reverseValue ? value - step : value + step); else base.OnMove(eventData); break;
                case MoveDirection.Up: if (axis == Axis.Vertical) Set(reverseValue ? value - step : value + step); else base.OnMove(eventData); break;
                case MoveDirection.Down: if (axis == Axis.Vertical) Set(reverseValue ? value + step : value - step); else base.OnMove(eventData); break;
            }
        }

        /// <summary>
        /// includeRectLayouts is ignored here. When it is true, Unity flips the slider's child
        /// layouts to match a changed axis or reversal.
        /// </summary>
        public void SetDirection(Direction direction, bool includeRectLayouts) { m_Direction = direction; UpdateVisuals(); }
    }
}
