// Plain stand-in of the Unity engine's UnityEvents, EventSystem and uGUI components.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityStandIn;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        // A listener added while a scene is built stands for one wired in the Inspector: RemoveAllListeners keeps it.
        internal List<(Delegate call, bool persistent)> calls = new List<(Delegate, bool)>();

        protected void Add(Delegate call)
        {
            if (call != null) calls.Add((call, Engine.loading));
        }

        protected Delegate[] Snapshot() => calls.ConvertAll(c => c.call).ToArray();

        public void RemoveAllListeners() => calls.RemoveAll(c => !c.persistent);

        /// <summary>A copy whose listeners on objects inside the clone point at their counterparts.</summary>
        internal UnityEventBase CloneFor(Dictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)Engine.CreateInstance(GetType());
            copy.calls = calls.ConvertAll(c =>
            {
                Delegate call = c.call;
                if (call.Target is Object target && map.TryGetValue(target, out Object mapped))
                    call = Delegate.CreateDelegate(call.GetType(), mapped, call.Method);
                return (call, c.persistent);
            });
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void Invoke()
        {
            foreach (Delegate call in Snapshot()) ((UnityAction)call)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in Snapshot()) ((UnityAction<T0>)call)(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface ISelectHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler { void OnSubmit(BaseEventData eventData); }

    public class BaseEventData { }

    /// <summary>Always a left click.</summary>
    public class PointerEventData : BaseEventData { }

    public class EventSystem : MonoBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        GameObject selected;
        internal bool selecting;

        /// <summary>The last enabled EventSystem.</summary>
        public static EventSystem current => systems.Count > 0 ? systems[systems.Count - 1] : null;

        public GameObject currentSelectedGameObject => selected;

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData());

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            selecting = true;
            try
            {
                if (selected == this.selected) return;
                Handlers.Send<IDeselectHandler>(this.selected, h => h.OnDeselect(pointer));
                this.selected = selected;
                Handlers.Send<ISelectHandler>(selected, h => h.OnSelect(pointer));
            }
            finally
            {
                selecting = false;
            }
        }

        /// <summary>The standalone input module's submit: Return or keypad Enter goes to the selected object.</summary>
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
                Handlers.Send<ISubmitHandler>(selected, h => h.OnSubmit(new BaseEventData()));
        }

        void OnEnable()
        {
            systems.Remove(this);
            systems.Add(this);
        }

        void OnDisable()
        {
            if (selected != null) SetSelectedGameObject(null);
            systems.Remove(this);
        }

        internal static void Reset() => systems.Clear();
    }
}

namespace UnityStandIn
{
    /// <summary>Sends an event to the handlers of one object, as Unity's ExecuteEvents does.</summary>
    internal static class Handlers
    {
        static bool Eligible(Component c) => !(c is Behaviour b) || b.isActiveAndEnabled;

        internal static void Send<T>(GameObject go, Action<T> call)
        {
            if (!go) return;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is T handler) || !Eligible(c)) continue;
                try { call(handler); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>The object itself or its nearest parent that has a handler.</summary>
        internal static GameObject Target<T>(GameObject go)
        {
            for (Transform t = go ? go.transform : null; t != null; t = t.parentT)
                if (t.go.components.Exists(c => c is T && Eligible(c))) return t.go;
            return null;
        }

        internal static void Bubble<T>(GameObject go, Action<T> call) => Send(Target<T>(go), call);
    }
}

namespace UnityEngine.UI
{
    /// <summary>The text of Text and TMP_Text.</summary>
    public abstract class TextGraphic : MonoBehaviour
    {
        [SerializeField] string m_Text = "";
        public string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public class Text : TextGraphic { }

    public class Image : MonoBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Sprite m_Sprite;

        public Color color { get => m_Color; set => m_Color = value; }
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    }

    [Serializable]
    public struct Navigation
    {
        /// <summary>
        /// There are three modes and only up and down targets here; Unity's Mode also has
        /// Horizontal and Vertical, so Automatic is 3 there and 1 here.
        /// </summary>
        public enum Mode { None, Automatic, Explicit }

        [SerializeField] Mode m_Mode;
        [SerializeField] Selectable m_SelectOnUp, m_SelectOnDown;

        public Mode mode { get => m_Mode; set => m_Mode = value; }
        public Selectable selectOnUp { get => m_SelectOnUp; set => m_SelectOnUp = value; }
        public Selectable selectOnDown { get => m_SelectOnDown; set => m_SelectOnDown = value; }
    }

    public class Selectable : MonoBehaviour, IPointerDownHandler, ISelectHandler
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Navigation m_Navigation = new Navigation { mode = Navigation.Mode.Automatic };

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                EventSystem es = EventSystem.current;
                if (!value && es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
            }
        }

        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }

        public void Select()
        {
            EventSystem es = EventSystem.current;
            if (es != null && !es.selecting) es.SetSelectedGameObject(gameObject);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            EventSystem es = EventSystem.current;
            if (m_Interactable && m_Navigation.mode != Navigation.Mode.None && es != null) es.SetSelectedGameObject(gameObject, eventData);
        }

        // Being an ISelectHandler makes it selectable (see Player.Click).
        public void OnSelect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick => m_OnClick;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable) m_OnClick.Invoke();
        }

        /// <summary>
        /// Only invokes onClick; Unity's OnSubmit also runs the pressed colour transition for a
        /// moment afterwards.
        /// </summary>
        public void OnSubmit(BaseEventData eventData) => OnPointerClick(null);
    }

    /// <summary>
    /// A click or submit does not flip it and setting isOn raises no event, unlike Unity's Toggle,
    /// which has onValueChanged and toggle groups.
    /// </summary>
    public class Toggle : Selectable
    {
        [SerializeField] bool m_IsOn;
        public bool isOn { get => m_IsOn; set => m_IsOn = value; }
    }

    /// <summary>InputField and TMP_InputField differ in the label's type only. Nothing reads focus: none is kept.</summary>
    public abstract class InputFieldBase<TLabel> : Selectable where TLabel : TextGraphic
    {
        /// <summary>
        /// Two content types only; in Unity's list Password is 7, here it is 1.
        /// </summary>
        public enum ContentType { Standard, Password }

        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] ContentType m_ContentType;
        [SerializeField] TLabel m_TextComponent;
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public string text
        {
            get => m_Text;
            set
            {
                // Stores the text as given; Unity's field also strips newlines on a single line,
                // applies its character limit and validates by content type.
                if (m_Text == (value ?? "")) return;
                m_Text = value ?? "";
                ForceLabelUpdate();
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        public ContentType contentType { get => m_ContentType; set { m_ContentType = value; ForceLabelUpdate(); } }
        public TLabel textComponent { get => m_TextComponent; set { m_TextComponent = value; ForceLabelUpdate(); } }
        public OnChangeEvent onValueChanged => m_OnValueChanged;

        /// <summary>What the field shows: the text, or one '*' a character for a password.</summary>
        internal string shownText => m_ContentType == ContentType.Password ? new string('*', m_Text.Length) : m_Text;

        public void ForceLabelUpdate()
        {
            if (m_TextComponent != null) m_TextComponent.text = shownText;
        }

        /// <summary>
        /// Does nothing here; Unity's starts editing the field on its next update.
        /// </summary>
        public void ActivateInputField() { }
    }

    public class InputField : InputFieldBase<Text> { }

    /// <summary>Dropdown and TMP_Dropdown, which differ in the caption's type.</summary>
    public abstract class DropdownBase<TLabel> : Selectable where TLabel : TextGraphic
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            public OptionData(string text) { m_Text = text; }
            public string text => m_Text;
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] TLabel m_CaptionText;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public TLabel captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }
        public List<OptionData> options => m_Options;
        public DropdownEvent onValueChanged => m_OnValueChanged;

        public int value { get => m_Value; set => Set(value, true); }
        public void SetValueWithoutNotify(int input) => Set(input, false);

        void Set(int input, bool notify)
        {
            if (m_Options.Count == 0) return;
            // Clamps before comparing, so with three options and value 2, setting 7 returns
            // without notifying; Unity's compares first, then clamps to 2 and invokes
            // onValueChanged.
            input = Math.Clamp(input, 0, m_Options.Count - 1);
            if (input == m_Value) return;
            m_Value = input;
            RefreshShownValue();
            if (notify) m_OnValueChanged.Invoke(m_Value);
        }

        internal string caption => m_Options.Count > 0 ? m_Options[Math.Clamp(m_Value, 0, m_Options.Count - 1)]?.text ?? "" : "";

        public void RefreshShownValue()
        {
            if (m_CaptionText != null) m_CaptionText.text = caption;
        }

        public void AddOptions(List<string> options)
        {
            foreach (string o in options) m_Options.Add(new OptionData(o));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }
    }

    public class Dropdown : DropdownBase<Text> { }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing here; Unity's rebuilds the layout under layoutRoot at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
