// Stand-in for Unity's UnityEngine.UI.InputField: the text (cut to characterLimit, checked by the content type's validation) shown in its text component, onValueChanged and onEndEdit, focus on click and end of edit on deselect or submit.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace UnityEngine.UI {
    public class InputField : Selectable, IUpdateSelectedHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, ISubmitHandler {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [FormerlySerializedAs("inputType")] [SerializeField] InputType m_InputType = InputType.Standard;
        [FormerlySerializedAs("asteriskChar")] [SerializeField] char m_AsteriskChar = '*';
        [FormerlySerializedAs("validation")] [SerializeField] CharacterValidation m_CharacterValidation = CharacterValidation.None;
        [FormerlySerializedAs("characterLimit")] [SerializeField] int m_CharacterLimit;
        [FormerlySerializedAs("onSubmit")] [FormerlySerializedAs("m_OnSubmit")] [FormerlySerializedAs("m_EndEdit")] [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [FormerlySerializedAs("onValueChange")] [FormerlySerializedAs("m_OnValueChange")] [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [FormerlySerializedAs("onValidateInput")] [NonSerialized] OnValidateInput m_OnValidateInput;
        [SerializeField] LineType m_LineType = LineType.SingleLine;
        [SerializeField] bool m_HideMobileInput;
        [SerializeField] bool m_ReadOnly;
        [SerializeField] Color m_SelectionColor = new Color(168f / 255f, 206f / 255f, 255f / 255f, 192f / 255f);
        [SerializeField] float m_CaretBlinkRate = 0.85f;
        [SerializeField] int m_CaretWidth = 1;
        [FormerlySerializedAs("mValue")] [SerializeField] protected string m_Text = string.Empty;
        [NonSerialized] bool m_AllowInput;
        [NonSerialized] int m_CaretPosition;

        protected InputField() { }

        public string text { get { return m_Text; } set { SetText(value, true); } }
        public void SetTextWithoutNotify(string input) { SetText(input, false); }

        void SetText(string value, bool sendCallback) {
            if (m_Text == value) return;
            if (value == null) value = "";
            value = value.Replace("\0", string.Empty);
            if (m_LineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\t", "");
            if (m_OnValidateInput != null || m_CharacterValidation != CharacterValidation.None) {
                m_Text = "";
                var validate = m_OnValidateInput ?? Validate;
                foreach (var c in value) {
                    if (m_CharacterLimit > 0 && m_Text.Length >= m_CharacterLimit) break;
                    char ch = validate(m_Text, m_Text.Length, c);
                    if (ch != 0) m_Text += ch;
                }
            } else {
                m_Text = m_CharacterLimit > 0 && value.Length > m_CharacterLimit ? value.Substring(0, m_CharacterLimit) : value;
            }
            m_CaretPosition = m_Text.Length;
            if (sendCallback) SendOnValueChanged();
            UpdateLabel();
        }

        public bool isFocused { get { return m_AllowInput; } }
        public float caretBlinkRate { get { return m_CaretBlinkRate; } set { m_CaretBlinkRate = value; } }
        public int caretWidth { get { return m_CaretWidth; } set { m_CaretWidth = value; } }
        public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; UpdateLabel(); } }
        public Color selectionColor { get { return m_SelectionColor; } set { m_SelectionColor = value; } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        [Obsolete("onValueChange has been renamed to onValueChanged")]
        public OnChangeEvent onValueChange { get { return onValueChanged; } set { onValueChanged = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public OnValidateInput onValidateInput { get { return m_OnValidateInput; } set { m_OnValidateInput = value; } }
        public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = Math.Max(0, value); if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit) text = m_Text.Substring(0, m_CharacterLimit); } }
        public ContentType contentType { get { return m_ContentType; } set { m_ContentType = value; EnforceContentType(); } }
        /// <summary>
        /// Unlike Unity, whose lineType, inputType and characterValidation setters switch
        /// contentType to Custom when it no longer fits, these setters leave contentType as it is.
        /// </summary>
        public LineType lineType { get { return m_LineType; } set { m_LineType = value; } }
        public InputType inputType { get { return m_InputType; } set { m_InputType = value; } }
        public CharacterValidation characterValidation { get { return m_CharacterValidation; } set { m_CharacterValidation = value; } }
        public bool readOnly { get { return m_ReadOnly; } set { m_ReadOnly = value; } }
        public bool multiLine { get { return m_LineType == LineType.MultiLineNewline || m_LineType == LineType.MultiLineSubmit; } }
        public char asteriskChar { get { return m_AsteriskChar; } set { m_AsteriskChar = value; UpdateLabel(); } }
        public bool shouldHideMobileInput { get { return m_HideMobileInput; } set { m_HideMobileInput = value; } }
        /// <summary>
        /// Only ever set to false in this stub; Unity sets it when the edit is cancelled with the
        /// Escape key.
        /// </summary>
        public bool wasCanceled { get; private set; }
        public int caretPosition { get { return m_CaretPosition; } set { m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length); } }
        /// <summary>
        /// Both selection ends map to the caret, so no text is ever selected in this stub, unlike
        /// Unity, which keeps the two apart.
        /// </summary>
        public int selectionAnchorPosition { get { return m_CaretPosition; } set { caretPosition = value; } }
        public int selectionFocusPosition { get { return m_CaretPosition; } set { caretPosition = value; } }

        void EnforceContentType() {
            switch (m_ContentType) {
                case ContentType.Standard: case ContentType.Autocorrected: m_InputType = m_ContentType == ContentType.Standard ? InputType.Standard : InputType.AutoCorrect; m_CharacterValidation = CharacterValidation.None; break;
                case ContentType.IntegerNumber: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Integer; break;
                case ContentType.DecimalNumber: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Decimal; break;
                case ContentType.Alphanumeric: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Alphanumeric; break;
                case ContentType.Name: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Name; break;
                case ContentType.EmailAddress: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.EmailAddress; break;
                case ContentType.Password: m_LineType = LineType.SingleLine; m_InputType = InputType.Password; m_CharacterValidation = CharacterValidation.None; break;
                case ContentType.Pin: m_LineType = LineType.SingleLine; m_InputType = InputType.Password; m_CharacterValidation = CharacterValidation.Integer; break;
            }
        }

        /// <summary>Unity's character checks for the validation modes, simplified: digits, a sign and a point, letters and digits, names, e-mail characters.</summary>
        protected char Validate(string text, int pos, char ch) {
            switch (m_CharacterValidation) {
                case CharacterValidation.Integer:
                    if (ch >= '0' && ch <= '9') return ch;
                    if (ch == '-' && pos == 0 && !text.Contains("-")) return ch;
                    return '\0';
                case CharacterValidation.Decimal:
                    if (ch >= '0' && ch <= '9') return ch;
                    if (ch == '-' && pos == 0 && !text.Contains("-")) return ch;
                    if ((ch == '.' || ch == ',') && !text.Contains(".") && !text.Contains(",")) return ch;
                    return '\0';
                case CharacterValidation.Alphanumeric:
                    return char.IsLetterOrDigit(ch) ? ch : '\0';
                case CharacterValidation.Name:
                    if (char.IsLetter(ch)) return pos == 0 || text[pos - 1] == ' ' ? char.ToUpper(ch) : char.ToLower(ch);
                    if (ch == '\'' || ch == ' ' || ch == '-') return pos > 0 && text[pos - 1] != ch ? ch : '\0';
                    return '\0';
                case CharacterValidation.EmailAddress:
                    if (char.IsLetterOrDigit(ch) || "@.!#$%&'*+-/=?^_`{|}~".IndexOf(ch) >= 0) return ch == '@' && text.Contains("@") ? '\0' : ch;
                    return '\0';
            }
            return ch;
        }

        /// <summary>Shows the text (or asterisks) in the text component, and the placeholder while it is empty.</summary>
        protected void UpdateLabel() {
            if (m_TextComponent != null) {
                var shown = m_InputType == InputType.Password ? new string(m_AsteriskChar, m_Text.Length) : m_Text;
                m_TextComponent.text = shown;
            }
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }
        void SendOnValueChanged() { if (m_OnValueChanged != null) m_OnValueChanged.Invoke(m_Text); }
        protected void SendOnSubmit() { if (m_OnEndEdit != null) m_OnEndEdit.Invoke(m_Text); }

        protected override void OnEnable() {
            base.OnEnable();
            if (m_Text == null) m_Text = string.Empty;
            UpdateLabel();
        }
        protected override void OnDisable() {
            DeactivateInputField();
            base.OnDisable();
        }

        public void ActivateInputField() {
            if (m_TextComponent == null || !IsActive() || !IsInteractable()) return;
            // Focus takes effect at once here; Unity waits until the next update and may open the
            // touch-screen keyboard.
            m_AllowInput = true;
            wasCanceled = false;
            m_CaretPosition = m_Text.Length;
        }
        /// <summary>Ends the edit: onEndEdit gets the text, as when the keyboard closes.</summary>
        public void DeactivateInputField() {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            SendOnSubmit();
        }
        public void ForceLabelUpdate() { UpdateLabel(); }
        /// <summary>
        /// The shift argument is ignored; in Unity it extends the selection to the new position.
        /// </summary>
        public void MoveTextEnd(bool shift) { m_CaretPosition = m_Text.Length; }
        public void MoveTextStart(bool shift) { m_CaretPosition = 0; }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        public virtual void OnPointerClick(PointerEventData eventData) {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }
        public virtual void OnSubmit(BaseEventData eventData) {
            if (!IsActive() || !IsInteractable()) return;
            if (!isFocused) ActivateInputField(); else DeactivateInputField();
        }
        /// <summary>
        /// Empty here; Unity reads typed keys and edits the text in this handler while the field is
        /// focused.
        /// </summary>
        public virtual void OnUpdateSelected(BaseEventData eventData) { }
        /// <summary>
        /// The drag handlers do nothing here; in Unity dragging selects text.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}
