// Stand-in for Unity's UnityEngine.UI.Selectable (with ColorBlock, SpriteState, Navigation, AnimationTriggers): interactable, target graphic and transition; pointer and selection events move its state and tint or swap the target graphic at once.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace UnityEngine.UI {
    [Serializable]
    public struct ColorBlock : IEquatable<ColorBlock> {
        [SerializeField] Color m_NormalColor;
        [SerializeField] Color m_HighlightedColor;
        [SerializeField] Color m_PressedColor;
        [SerializeField] Color m_SelectedColor;
        [SerializeField] Color m_DisabledColor;
        [SerializeField] float m_ColorMultiplier;
        [SerializeField] float m_FadeDuration;

        public Color normalColor { get { return m_NormalColor; } set { m_NormalColor = value; } }
        public Color highlightedColor { get { return m_HighlightedColor; } set { m_HighlightedColor = value; } }
        public Color pressedColor { get { return m_PressedColor; } set { m_PressedColor = value; } }
        public Color selectedColor { get { return m_SelectedColor; } set { m_SelectedColor = value; } }
        public Color disabledColor { get { return m_DisabledColor; } set { m_DisabledColor = value; } }
        public float colorMultiplier { get { return m_ColorMultiplier; } set { m_ColorMultiplier = value; } }
        public float fadeDuration { get { return m_FadeDuration; } set { m_FadeDuration = value; } }

        public static ColorBlock defaultColorBlock {
            get {
                return new ColorBlock {
                    m_NormalColor = new Color(1f, 1f, 1f, 1f),
                    m_HighlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
                    m_PressedColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 1f),
                    m_SelectedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
                    m_DisabledColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 0.5019608f),
                    m_ColorMultiplier = 1f,
                    m_FadeDuration = 0.1f
                };
            }
        }
        public override bool Equals(object obj) { return obj is ColorBlock other && Equals(other); }
        public bool Equals(ColorBlock other) {
            return normalColor == other.normalColor && highlightedColor == other.highlightedColor && pressedColor == other.pressedColor &&
                   selectedColor == other.selectedColor && disabledColor == other.disabledColor && colorMultiplier == other.colorMultiplier && fadeDuration == other.fadeDuration;
        }
        public static bool operator ==(ColorBlock point1, ColorBlock point2) { return point1.Equals(point2); }
        public static bool operator !=(ColorBlock point1, ColorBlock point2) { return !point1.Equals(point2); }
        public override int GetHashCode() { return normalColor.GetHashCode() ^ pressedColor.GetHashCode(); }
    }

    [Serializable]
    public struct SpriteState : IEquatable<SpriteState> {
        [SerializeField] Sprite m_HighlightedSprite;
        [SerializeField] Sprite m_PressedSprite;
        [SerializeField] Sprite m_SelectedSprite;
        [SerializeField] Sprite m_DisabledSprite;
        public Sprite highlightedSprite { get { return m_HighlightedSprite; } set { m_HighlightedSprite = value; } }
        public Sprite pressedSprite { get { return m_PressedSprite; } set { m_PressedSprite = value; } }
        public Sprite selectedSprite { get { return m_SelectedSprite; } set { m_SelectedSprite = value; } }
        public Sprite disabledSprite { get { return m_DisabledSprite; } set { m_DisabledSprite = value; } }
        public bool Equals(SpriteState other) {
            return highlightedSprite == other.highlightedSprite && pressedSprite == other.pressedSprite && selectedSprite == other.selectedSprite && disabledSprite == other.disabledSprite;
        }
    }

    [Serializable]
    public struct Navigation : IEquatable<Navigation> {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        [SerializeField] Mode m_Mode;
        [SerializeField] bool m_WrapAround;
        [SerializeField] Selectable m_SelectOnUp;
        [SerializeField] Selectable m_SelectOnDown;
        [SerializeField] Selectable m_SelectOnLeft;
        [SerializeField] Selectable m_SelectOnRight;
        public Mode mode { get { return m_Mode; } set { m_Mode = value; } }
        public bool wrapAround { get { return m_WrapAround; } set { m_WrapAround = value; } }
        public Selectable selectOnUp { get { return m_SelectOnUp; } set { m_SelectOnUp = value; } }
        public Selectable selectOnDown { get { return m_SelectOnDown; } set { m_SelectOnDown = value; } }
        public Selectable selectOnLeft { get { return m_SelectOnLeft; } set { m_SelectOnLeft = value; } }
        public Selectable selectOnRight { get { return m_SelectOnRight; } set { m_SelectOnRight = value; } }
        public static Navigation defaultNavigation { get { return new Navigation { m_Mode = Mode.Automatic }; } }
        public bool Equals(Navigation other) {
            return mode == other.mode && selectOnUp == other.selectOnUp && selectOnDown == other.selectOnDown && selectOnLeft == other.selectOnLeft && selectOnRight == other.selectOnRight;
        }
    }

    [Serializable]
    public class AnimationTriggers {
        [SerializeField] string m_NormalTrigger = "Normal";
        [SerializeField] string m_HighlightedTrigger = "Highlighted";
        [SerializeField] string m_PressedTrigger = "Pressed";
        [SerializeField] string m_SelectedTrigger = "Selected";
        [SerializeField] string m_DisabledTrigger = "Disabled";
        public string normalTrigger { get { return m_NormalTrigger; } set { m_NormalTrigger = value; } }
        public string highlightedTrigger { get { return m_HighlightedTrigger; } set { m_HighlightedTrigger = value; } }
        public string pressedTrigger { get { return m_PressedTrigger; } set { m_PressedTrigger = value; } }
        public string selectedTrigger { get { return m_SelectedTrigger; } set { m_SelectedTrigger = value; } }
        public string disabledTrigger { get { return m_DisabledTrigger; } set { m_DisabledTrigger = value; } }
    }

    [SelectionBase]
    [DisallowMultipleComponent]
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        static readonly List<Selectable> s_Selectables = new List<Selectable>();

        [FormerlySerializedAs("navigation")] [SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
        [FormerlySerializedAs("transition")] [SerializeField] Transition m_Transition = Transition.ColorTint;
        [FormerlySerializedAs("colors")] [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [FormerlySerializedAs("spriteState")] [SerializeField] SpriteState m_SpriteState;
        [FormerlySerializedAs("animationTriggers")] [SerializeField] AnimationTriggers m_AnimationTriggers = new AnimationTriggers();
        [Tooltip("Can the Selectable be interacted with?")] [SerializeField] bool m_Interactable = true;
        [FormerlySerializedAs("highlightGraphic")] [FormerlySerializedAs("m_HighlightGraphic")] [SerializeField] Graphic m_TargetGraphic;

        [NonSerialized] bool m_IsPointerInside;
        [NonSerialized] bool m_IsPointerDown;
        [NonSerialized] bool m_HasSelection;

        protected Selectable() { }

        public static Selectable[] allSelectablesArray { get { return s_Selectables.ToArray(); } }
        public static List<Selectable> allSelectables { get { return new List<Selectable>(s_Selectables); } }
        public static int allSelectableCount { get { return s_Selectables.Count; } }

        public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }
        public Transition transition { get { return m_Transition; } set { if (m_Transition != value) { m_Transition = value; OnSetProperty(); } } }
        /// <summary>
        /// Here colors, spriteState and animationTriggers reapply the current state every time they
        /// are set, even to an equal value. Unity's setters reapply only when the value actually
        /// changed.
        /// </summary>
        public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; OnSetProperty(); } }
        public SpriteState spriteState { get { return m_SpriteState; } set { m_SpriteState = value; OnSetProperty(); } }
        public AnimationTriggers animationTriggers { get { return m_AnimationTriggers; } set { m_AnimationTriggers = value; OnSetProperty(); } }
        public Graphic targetGraphic { get { return m_TargetGraphic; } set { if (m_TargetGraphic != value) { m_TargetGraphic = value; OnSetProperty(); } } }
        public bool interactable {
            get { return m_Interactable; }
            set {
                if (m_Interactable == value) return;
                m_Interactable = value;
                if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
                OnSetProperty();
            }
        }
        /// <summary>The target graphic as an Image.</summary>
        public Image image { get { return m_TargetGraphic as Image; } set { m_TargetGraphic = value; } }

        protected bool isPointerInside { get { return m_IsPointerInside; } set { m_IsPointerInside = value; } }
        protected bool isPointerDown { get { return m_IsPointerDown; } set { m_IsPointerDown = value; } }
        protected bool hasSelection { get { return m_HasSelection; } set { m_HasSelection = value; } }

        /// <summary>Interactable, and no enabled CanvasGroup above it (up to one that ignores its parents) forbids interaction.</summary>
        public virtual bool IsInteractable() { return m_Interactable && CanvasGroup.GroupsAllowInteraction(transform); }

        protected SelectionState currentSelectionState {
            get {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (m_IsPointerDown) return SelectionState.Pressed;
                if (m_HasSelection) return SelectionState.Selected;
                if (m_IsPointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        protected override void Awake() {
            base.Awake();
            if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
        }
        protected override void OnEnable() {
            base.OnEnable();
            s_Selectables.Add(this);
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) m_HasSelection = true;
            m_IsPointerDown = false;
            DoStateTransition(currentSelectionState, true);
        }
        protected override void OnDisable() {
            s_Selectables.Remove(this);
            InstantClearState();
            base.OnDisable();
        }
        protected override void OnCanvasGroupChanged() { OnSetProperty(); }
        protected override void OnDidApplyAnimationProperties() { OnSetProperty(); }

        void OnSetProperty() { DoStateTransition(currentSelectionState, true); }

        protected virtual void InstantClearState() {
            m_IsPointerInside = false;
            m_IsPointerDown = false;
            m_HasSelection = false;
            // InstantClearState has no Animation case here, so an Animation transition is left as
            // it is. Unity's fires the normal trigger on the animator.
            switch (m_Transition) {
                case Transition.ColorTint: StartColorTween(Color.white, true); break;
                case Transition.SpriteSwap: DoSpriteSwap(null); break;
            }
        }

        /// <summary>Tints or swaps the target graphic for the state, at once.</summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant) {
            if (!gameObject.activeInHierarchy) return;
            Color tintColor; Sprite transitionSprite;
            switch (state) {
                case SelectionState.Highlighted: tintColor = m_Colors.highlightedColor; transitionSprite = m_SpriteState.highlightedSprite; break;
                case SelectionState.Pressed: tintColor = m_Colors.pressedColor; transitionSprite = m_SpriteState.pressedSprite; break;
                case SelectionState.Selected: tintColor = m_Colors.selectedColor; transitionSprite = m_SpriteState.selectedSprite; break;
                case SelectionState.Disabled: tintColor = m_Colors.disabledColor; transitionSprite = m_SpriteState.disabledSprite; break;
                default: tintColor = m_Colors.normalColor; transitionSprite = null; break;
            }
            // An Animation transition sets no animator trigger here. Unity fires the trigger named
            // in animationTriggers for the chosen state.
            switch (m_Transition) {
                case Transition.ColorTint: StartColorTween(tintColor * m_Colors.colorMultiplier, instant); break;
                case Transition.SpriteSwap: DoSpriteSwap(transitionSprite); break;
            }
        }
        void StartColorTween(Color targetColor, bool instant) {
            if (m_TargetGraphic == null) return;
            m_TargetGraphic.CrossFadeColor(targetColor, instant ? 0f : m_Colors.fadeDuration, true, true);
        }
        void DoSpriteSwap(Sprite newSprite) {
            if (image == null) return;
            image.overrideSprite = newSprite;
        }

        protected bool IsHighlighted() { return IsActive() && IsInteractable() && m_IsPointerInside && !m_IsPointerDown && !m_HasSelection; }
        protected bool IsPressed() { return IsActive() && IsInteractable() && m_IsPointerDown; }
        void EvaluateAndTransitionToSelectionState() {
            if (!IsActive() || !IsInteractable()) return;
            DoStateTransition(currentSelectionState, false);
        }

        /// <summary>
        /// Outside Explicit mode these give null here, so Automatic, Horizontal and Vertical
        /// navigation never find a neighbour. Unity instead searches for the nearest active
        /// Selectable in that direction.
        /// </summary>
        public virtual Selectable FindSelectableOnLeft() { return m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnLeft : null; }
        public virtual Selectable FindSelectableOnRight() { return m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnRight : null; }
        public virtual Selectable FindSelectableOnUp() { return m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnUp : null; }
        public virtual Selectable FindSelectableOnDown() { return m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnDown : null; }

        public virtual void OnMove(AxisEventData eventData) {
            Selectable next = null;
            switch (eventData.moveDir) {
                case MoveDirection.Right: next = FindSelectableOnRight(); break;
                case MoveDirection.Up: next = FindSelectableOnUp(); break;
                case MoveDirection.Left: next = FindSelectableOnLeft(); break;
                case MoveDirection.Down: next = FindSelectableOnDown(); break;
            }
            if (next != null && next.IsActive()) { eventData.selectedObject = next.gameObject; }
        }

        public virtual void OnPointerDown(PointerEventData eventData) {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            m_IsPointerDown = true;
            EvaluateAndTransitionToSelectionState();
        }
        public virtual void OnPointerUp(PointerEventData eventData) {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_IsPointerDown = false;
            EvaluateAndTransitionToSelectionState();
        }
        public virtual void OnPointerEnter(PointerEventData eventData) { m_IsPointerInside = true; EvaluateAndTransitionToSelectionState(); }
        public virtual void OnPointerExit(PointerEventData eventData) { m_IsPointerInside = false; EvaluateAndTransitionToSelectionState(); }
        public virtual void OnSelect(BaseEventData eventData) { m_HasSelection = true; EvaluateAndTransitionToSelectionState(); }
        public virtual void OnDeselect(BaseEventData eventData) { m_HasSelection = false; EvaluateAndTransitionToSelectionState(); }

        public virtual void Select() {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }
}
