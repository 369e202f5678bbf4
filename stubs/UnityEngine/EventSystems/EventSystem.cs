// Stand-in for Unity's UnityEngine.EventSystems.EventSystem, BaseInputModule, StandaloneInputModule and BaseRaycaster: the current event system, its selected object and drag threshold; input itself comes from UnityEngine.StandIn.Pointer.
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
    [DisallowMultipleComponent]
    public class EventSystem : UIBehaviour {
        static readonly List<EventSystem> m_EventSystems = new List<EventSystem>();

        [SerializeField] GameObject m_FirstSelected;
        [SerializeField] bool m_sendNavigationEvents = true;
        [SerializeField] int m_DragThreshold = 10;
        [System.NonSerialized] GameObject m_CurrentSelected;
        [System.NonSerialized] bool m_SelectionGuard;
        [System.NonSerialized] BaseEventData m_DummyData;

        protected EventSystem() { }

        /// <summary>The first enabled event system; setting it moves the given one to the front.</summary>
        public static EventSystem current {
            get { return m_EventSystems.Count > 0 ? m_EventSystems[0] : null; }
            set {
                int index = m_EventSystems.IndexOf(value);
                if (index >= 0) { m_EventSystems.RemoveAt(index); m_EventSystems.Insert(0, value); }
            }
        }

        public bool sendNavigationEvents { get { return m_sendNavigationEvents; } set { m_sendNavigationEvents = value; } }
        public int pixelDragThreshold { get { return m_DragThreshold; } set { m_DragThreshold = value; } }
        public BaseInputModule currentInputModule { get { return GetComponent<BaseInputModule>(); } }
        public GameObject firstSelectedGameObject { get { return m_FirstSelected; } set { m_FirstSelected = value; } }
        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }
        [System.Obsolete("lastSelectedGameObject is no longer supported")]
        public GameObject lastSelectedGameObject { get { return null; } }
        /// <summary>
        /// Always true in this stub. Unity follows whether the application has focus.
        /// </summary>
        public bool isFocused { get { return true; } }
        public bool alreadySelecting { get { return m_SelectionGuard; } }

        BaseEventData baseEventDataCache { get { return m_DummyData ?? (m_DummyData = new BaseEventData(this)); } }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) {
            if (m_SelectionGuard) {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            if (selected == m_CurrentSelected) { m_SelectionGuard = false; return; }
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            m_SelectionGuard = false;
        }
        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, baseEventDataCache); }

        /// <summary>True while a Pointer tap or drag of the stand-in is over a UI object.</summary>
        public bool IsPointerOverGameObject() { return IsPointerOverGameObject(-1); }
        /// <summary>
        /// This stub ignores the pointer id: any pointer counts as over UI while
        /// StandIn.Pointer.OverUI is set. Unity asks the current input module about that particular
        /// pointer.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId) { return StandIn.Pointer.OverUI != null; }

        /// <summary>
        /// Unity asks every raycaster and sorts the hits. This stub gives at most one result, and
        /// since it has no module, its isValid is false.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) {
            raycastResults.Clear();
            var over = StandIn.Pointer.OverUI;
            if (over != null) raycastResults.Add(new RaycastResult { gameObject = over, screenPosition = eventData.position });
        }

        public void UpdateModules() { }

        protected override void OnEnable() {
            base.OnEnable();
            m_EventSystems.Add(this);
        }
        protected override void OnDisable() {
            m_EventSystems.Remove(this);
            base.OnDisable();
        }
        /// <summary>The input module's activation selects the first selected object, as Unity's does.</summary>
        protected override void Start() {
            base.Start();
            if (m_CurrentSelected == null && m_FirstSelected != null) SetSelectedGameObject(m_FirstSelected);
        }
        /// <summary>
        /// This stub only sends the update-selected event. Unity's Update also ticks the input
        /// modules and has the current one process input.
        /// </summary>
        protected virtual void Update() {
            if (m_CurrentSelected != null) ExecuteEvents.Execute(m_CurrentSelected, baseEventDataCache, ExecuteEvents.updateSelectedHandler);
        }
        public override string ToString() { return "Selected: " + currentSelectedGameObject; }
    }

    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour {
        public EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }
        public abstract void Process();
        public virtual bool IsPointerOverGameObject(int pointerId) { return false; }
        public virtual bool ShouldActivateModule() { return enabled && gameObject.activeInHierarchy; }
        public virtual void DeactivateModule() { }
        public virtual void ActivateModule() { }
        public virtual void UpdateModule() { }
        public virtual bool IsModuleSupported() { return true; }
    }

    public abstract class PointerInputModule : BaseInputModule {
        public const int kMouseLeftId = -1;
        public const int kMouseRightId = -2;
        public const int kMouseMiddleId = -3;
        public const int kFakeTouchesId = -4;
        public override bool IsPointerOverGameObject(int pointerId) { return StandIn.Pointer.OverUI != null; }
    }

    /// <summary>Keeps its settings; the stand-in's player input comes through UnityEngine.StandIn.Pointer.</summary>
    public class StandaloneInputModule : PointerInputModule {
        [SerializeField] string m_HorizontalAxis = "Horizontal";
        [SerializeField] string m_VerticalAxis = "Vertical";
        [SerializeField] string m_SubmitButton = "Submit";
        [SerializeField] string m_CancelButton = "Cancel";
        [SerializeField] float m_InputActionsPerSecond = 10;
        [SerializeField] float m_RepeatDelay = 0.5f;
        [SerializeField] bool m_ForceModuleActive;
        public string horizontalAxis { get { return m_HorizontalAxis; } set { m_HorizontalAxis = value; } }
        public string verticalAxis { get { return m_VerticalAxis; } set { m_VerticalAxis = value; } }
        public string submitButton { get { return m_SubmitButton; } set { m_SubmitButton = value; } }
        public string cancelButton { get { return m_CancelButton; } set { m_CancelButton = value; } }
        public float inputActionsPerSecond { get { return m_InputActionsPerSecond; } set { m_InputActionsPerSecond = value; } }
        public float repeatDelay { get { return m_RepeatDelay; } set { m_RepeatDelay = value; } }
        public bool forceModuleActive { get { return m_ForceModuleActive; } set { m_ForceModuleActive = value; } }
        public override void Process() { }
    }

    public abstract class BaseRaycaster : UIBehaviour {
        public abstract Camera eventCamera { get; }
        public virtual int sortOrderPriority { get { return int.MinValue; } }
        public virtual int renderOrderPriority { get { return int.MinValue; } }
        public virtual void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
        public override string ToString() { return "Name: " + gameObject + "\neventCamera: " + eventCamera; }
    }
}
