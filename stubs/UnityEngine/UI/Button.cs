// Stand-in for Unity's UnityEngine.UI.Button: onClick, invoked by a left click or a submit while the button is active, enabled and interactable.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace UnityEngine.UI {
    public class Button : Selectable, IPointerClickHandler, ISubmitHandler {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [FormerlySerializedAs("onClick")] [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        protected Button() { }

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        void Press() {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData) {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) {
            Press();
            if (!IsActive() || !IsInteractable()) return;
            // Unity holds the pressed look for the fade duration; this stub returns to the current
            // state at once.
            DoStateTransition(SelectionState.Pressed, true);
            DoStateTransition(currentSelectionState, true);
        }
    }
}
