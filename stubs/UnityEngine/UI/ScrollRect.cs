// Stand-in for Unity's UnityEngine.UI.ScrollRect: content, viewport, axes, movement settings, velocity and normalized position; a drag moves the content's anchoredPosition (kept inside the viewport unless unrestricted), inertia runs in LateUpdate, and onValueChanged fires as Unity's does.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    [SelectionBase]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler, ILayoutElement, ILayoutGroup {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] float m_Elasticity = 0.1f;
        [SerializeField] bool m_Inertia = true;
        [SerializeField] float m_DecelerationRate = 0.135f;
        [SerializeField] float m_ScrollSensitivity = 1.0f;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] ScrollbarVisibility m_HorizontalScrollbarVisibility;
        [SerializeField] ScrollbarVisibility m_VerticalScrollbarVisibility;
        [SerializeField] float m_HorizontalScrollbarSpacing;
        [SerializeField] float m_VerticalScrollbarSpacing;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        [NonSerialized] Vector2 m_PointerStartLocalCursor = Vector2.zero;
        [NonSerialized] protected Vector2 m_ContentStartPosition = Vector2.zero;
        [NonSerialized] Vector2 m_Velocity;
        [NonSerialized] bool m_Dragging;
        [NonSerialized] Vector2 m_PrevPosition = Vector2.zero;
        [NonSerialized] Rect m_PrevContentBounds;
        [NonSerialized] Rect m_PrevViewBounds;
        [NonSerialized] bool m_HasPrevData;

        protected ScrollRect() { }

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public MovementType movementType { get { return m_MovementType; } set { m_MovementType = value; } }
        public float elasticity { get { return m_Elasticity; } set { m_Elasticity = value; } }
        public bool inertia { get { return m_Inertia; } set { m_Inertia = value; } }
        public float decelerationRate { get { return m_DecelerationRate; } set { m_DecelerationRate = value; } }
        public float scrollSensitivity { get { return m_ScrollSensitivity; } set { m_ScrollSensitivity = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public ScrollbarVisibility horizontalScrollbarVisibility { get { return m_HorizontalScrollbarVisibility; } set { m_HorizontalScrollbarVisibility = value; } }
        public ScrollbarVisibility verticalScrollbarVisibility { get { return m_VerticalScrollbarVisibility; } set { m_VerticalScrollbarVisibility = value; } }
        public float horizontalScrollbarSpacing { get { return m_HorizontalScrollbarSpacing; } set { m_HorizontalScrollbarSpacing = value; } }
        public float verticalScrollbarSpacing { get { return m_VerticalScrollbarSpacing; } set { m_VerticalScrollbarSpacing = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

        protected RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : transform as RectTransform; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public override bool IsActive() { return base.IsActive() && m_Content != null; }
        public virtual void StopMovement() { m_Velocity = Vector2.zero; }
        /// <summary>
        /// Rebuild, LayoutComplete and GraphicUpdateComplete do nothing here. Unity's Rebuild
        /// refreshes the cached view and content bounds, the scrollbars and the previous-frame data
        /// once layout has run.
        /// </summary>
        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }

        /// <summary>
        /// Here OnEnable only clears the previous-frame data, so the first LateUpdate records a
        /// baseline without firing onValueChanged. Unity's OnEnable also registers the scroll rect
        /// for a layout rebuild and marks it dirty.
        /// </summary>
        protected override void OnEnable() { base.OnEnable(); m_HasPrevData = false; }
        protected override void OnDisable() { m_Dragging = false; m_Velocity = Vector2.zero; base.OnDisable(); }

        // ---- bounds, in the view's own space ----
        protected Rect viewBounds { get { var v = viewRect; return v != null ? v.rect : new Rect(); } }

        /// <summary>The content's rect in the view's space (taking the content's parent as lying on the view), grown to the view's size as Unity's bounds are.</summary>
        protected Rect contentBounds {
            // Rotation, and any transform between the content's parent and the view, are ignored
            // here. Unity maps the content's world corners into the view's local space, so rotated
            // or nested content is measured as it appears.
            get {
                if (m_Content == null) return new Rect();
                var parentRect = m_Content.parent is RectTransform p ? p.rect : viewBounds;
                var anchorPoint = new Vector2(
                    Mathf.Lerp(m_Content.anchorMin.x, m_Content.anchorMax.x, m_Content.pivot.x),
                    Mathf.Lerp(m_Content.anchorMin.y, m_Content.anchorMax.y, m_Content.pivot.y));
                var pivotPosition = parentRect.min + Vector2.Scale(parentRect.size, anchorPoint) + m_Content.anchoredPosition;
                var r = m_Content.rect;
                var scale = (Vector2)m_Content.localScale;
                var min = pivotPosition + Vector2.Scale(r.min, scale);
                var size = Vector2.Scale(r.size, scale);
                var view = viewBounds;
                var center = min + size * 0.5f;
                for (int axis = 0; axis < 2; axis++) {
                    float excess = view.size[axis] - size[axis];
                    if (excess > 0) { center[axis] -= excess * (m_Content.pivot[axis] - 0.5f); size[axis] = view.size[axis]; }
                }
                return new Rect(center - size * 0.5f, size);
            }
        }

        Vector2 CalculateOffset(Vector2 delta) {
            var offset = Vector2.zero;
            if (m_MovementType == MovementType.Unrestricted) return offset;
            var b = contentBounds; var v = viewBounds;
            Vector2 min = b.min + delta, max = b.max + delta;
            if (m_Horizontal) {
                if (min.x > v.xMin) offset.x = v.xMin - min.x;
                else if (max.x < v.xMax) offset.x = v.xMax - max.x;
            }
            if (m_Vertical) {
                if (max.y < v.yMax) offset.y = v.yMax - max.y;
                else if (min.y > v.yMin) offset.y = v.yMin - min.y;
            }
            return offset;
        }

        static float RubberDelta(float overStretching, float viewSize) {
            return (1 - (1 / ((Mathf.Abs(overStretching) * 0.55f / viewSize) + 1))) * viewSize * Mathf.Sign(overStretching);
        }

        /// <summary>Moves the content's anchoredPosition (and its localPosition by the same amount) on the scrolling axes.</summary>
        protected virtual void SetContentAnchoredPosition(Vector2 position) {
            if (!m_Horizontal) position.x = m_Content.anchoredPosition.x;
            if (!m_Vertical) position.y = m_Content.anchoredPosition.y;
            if (position == m_Content.anchoredPosition) return;
            var delta = position - m_Content.anchoredPosition;
            m_Content.anchoredPosition = position;
            m_Content.localPosition += new Vector3(delta.x, delta.y, 0);
        }

        // ---- normalized position ----
        public Vector2 normalizedPosition {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }
        public float horizontalNormalizedPosition { get { return GetNormalizedPosition(0); } set { SetNormalizedPosition(value, 0); } }
        public float verticalNormalizedPosition { get { return GetNormalizedPosition(1); } set { SetNormalizedPosition(value, 1); } }

        float GetNormalizedPosition(int axis) {
            var b = contentBounds; var v = viewBounds;
            if (b.size[axis] <= v.size[axis] || Mathf.Approximately(b.size[axis], v.size[axis]))
                return v.min[axis] > b.min[axis] ? 1 : 0;
            return (v.min[axis] - b.min[axis]) / (b.size[axis] - v.size[axis]);
        }
        protected virtual void SetNormalizedPosition(float value, int axis) {
            if (m_Content == null) return;
            var b = contentBounds; var v = viewBounds;
            float hiddenLength = b.size[axis] - v.size[axis];
            float contentBoundsMinPosition = v.min[axis] - value * hiddenLength;
            float moved = contentBoundsMinPosition - b.min[axis];
            if (Mathf.Abs(moved) > 0.01f) {
                var anchored = m_Content.anchoredPosition;
                anchored[axis] += moved;
                var local = m_Content.localPosition;
                local[axis] += moved;
                m_Content.anchoredPosition = anchored;
                m_Content.localPosition = local;
                m_Velocity[axis] = 0;
            }
        }

        // ---- pointer ----
        Vector2 LocalCursor(PointerEventData eventData) { return StandIn.Pointer.ScreenToLocal(viewRect, eventData.position); }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Velocity = Vector2.zero;
        }
        public virtual void OnBeginDrag(PointerEventData eventData) {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            m_PointerStartLocalCursor = LocalCursor(eventData);
            m_ContentStartPosition = m_Content.anchoredPosition;
            m_Dragging = true;
        }
        public virtual void OnEndDrag(PointerEventData eventData) {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Dragging = false;
        }
        public virtual void OnDrag(PointerEventData eventData) {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            var pointerDelta = LocalCursor(eventData) - m_PointerStartLocalCursor;
            var position = m_ContentStartPosition + pointerDelta;
            var offset = CalculateOffset(position - m_Content.anchoredPosition);
            position += offset;
            if (m_MovementType == MovementType.Elastic) {
                var v = viewBounds;
                if (offset.x != 0) position.x -= RubberDelta(offset.x, v.size.x);
                if (offset.y != 0) position.y -= RubberDelta(offset.y, v.size.y);
            }
            SetContentAnchoredPosition(position);
        }
        public virtual void OnScroll(PointerEventData data) {
            if (!IsActive()) return;
            var delta = data.scrollDelta;
            delta.y *= -1;
            if (m_Vertical && !m_Horizontal) { if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x; delta.x = 0; }
            if (m_Horizontal && !m_Vertical) { if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y; delta.y = 0; }
            var position = m_Content.anchoredPosition + delta * m_ScrollSensitivity;
            if (m_MovementType == MovementType.Clamped) position += CalculateOffset(position - m_Content.anchoredPosition);
            SetContentAnchoredPosition(position);
        }

        /// <summary>Unity's LateUpdate: elastic return (here at once), inertia, and onValueChanged when the content or bounds moved.</summary>
        protected virtual void LateUpdate() {
            if (m_Content == null) return;
            float deltaTime = Time.unscaledDeltaTime;
            var offset = CalculateOffset(Vector2.zero);
            if (!m_Dragging && (offset != Vector2.zero || m_Velocity != Vector2.zero)) {
                var position = m_Content.anchoredPosition;
                for (int axis = 0; axis < 2; axis++) {
                    if (m_MovementType == MovementType.Elastic && offset[axis] != 0) { position[axis] += offset[axis]; m_Velocity[axis] = 0; }
                    else if (m_Inertia) {
                        m_Velocity[axis] *= Mathf.Pow(m_DecelerationRate, deltaTime);
                        if (Mathf.Abs(m_Velocity[axis]) < 1) m_Velocity[axis] = 0;
                        position[axis] += m_Velocity[axis] * deltaTime;
                    } else m_Velocity[axis] = 0;
                }
                if (m_MovementType == MovementType.Clamped) position += CalculateOffset(position - m_Content.anchoredPosition);
                SetContentAnchoredPosition(position);
            }
            if (m_Dragging && m_Inertia && deltaTime > 0) {
                var newVelocity = (m_Content.anchoredPosition - m_PrevPosition) / deltaTime;
                m_Velocity = Vector2.Lerp(m_Velocity, newVelocity, deltaTime * 10);
            }
            var vb = viewBounds; var cb = contentBounds;
            if (!m_HasPrevData || vb != m_PrevViewBounds || cb != m_PrevContentBounds || m_Content.anchoredPosition != m_PrevPosition) {
                if (m_HasPrevData) m_OnValueChanged.Invoke(normalizedPosition);
                m_PrevPosition = m_Content.anchoredPosition;
                m_PrevViewBounds = vb;
                m_PrevContentBounds = cb;
                m_HasPrevData = true;
            }
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return -1; } }
        public virtual float preferredWidth { get { return -1; } }
        public virtual float flexibleWidth { get { return -1; } }
        public virtual float minHeight { get { return -1; } }
        public virtual float preferredHeight { get { return -1; } }
        public virtual float flexibleHeight { get { return -1; } }
        public virtual int layoutPriority { get { return -1; } }
        /// <summary>
        /// SetLayoutHorizontal and SetLayoutVertical are empty here. Unity's refresh the cached
        /// bounds and, for AutoHideAndExpandViewport, resize the viewport to make room for the
        /// scrollbars.
        /// </summary>
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }
}
