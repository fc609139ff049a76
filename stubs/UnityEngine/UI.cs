// Stand-in for UnityEngine.Events (UnityEvent, UnityAction) and the Unity UI controls (UnityEngine.UI):
// controls keep their values and raise their events as Unity's do; nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal List<System.Delegate> calls = new List<System.Delegate>();
        public void RemoveAllListeners() => calls.Clear();
        internal UnityEventBase Clone() { var c = (UnityEventBase)MemberwiseClone(); c.calls = new List<System.Delegate>(calls); return c; }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        /// <summary>
        /// List.Remove drops only the first match, so a listener added twice stays once; Unity's
        /// RemoveListener removes every matching call.
        /// </summary>
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void Invoke() { foreach (UnityAction a in calls.ToArray()) a(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in calls.ToArray()) a(arg0); }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour
    {
        [field: SerializeField] public virtual Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Text : Graphic
    {
        [SerializeField] string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        internal override string Info() => "text=" + Engine.Show(text) + ", color=" + color;
    }

    public class Image : Graphic
    {
        [SerializeField] float m_FillAmount = 1f;
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        internal override string Info() => "fillAmount=" + Engine.Show(fillAmount) + ", color=" + color;
    }

    public class Selectable : MonoBehaviour
    {
        internal static Selectable selected;
        [field: SerializeField] public bool interactable { get; set; } = true;
        /// <summary>
        /// Kept in a static field here with no EventSystem; in Unity, Select goes through
        /// EventSystem.current.SetSelectedGameObject.
        /// </summary>
        public virtual void Select() => selected = this;
        internal override string Info() => "interactable=" + interactable + (selected == this ? ", selected" : "") + (Value() != null ? ", " + Value() : "");
        internal virtual string Value() => null;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        [field: SerializeField] public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        [field: SerializeField] public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;
        public ToggleGroup group { get => m_Group; set { m_Group = value; if (m_IsOn && value != null) value.TurnOthersOff(this); } }
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                // In an active group, turning one on turns the others off, and the last one cannot be turned off unless allowed.
                if (m_Group != null && m_Group.isActiveAndEnabled && isActiveAndEnabled && (m_IsOn || (!m_Group.Members().Any(t => t.m_IsOn) && !m_Group.allowSwitchOff)))
                {
                    m_IsOn = true;
                    m_Group.TurnOthersOff(this);
                }
                onValueChanged.Invoke(m_IsOn);
            }
        }
        internal override string Value() => "isOn=" + isOn;
    }

    public class ToggleGroup : MonoBehaviour
    {
        [field: SerializeField] public bool allowSwitchOff { get; set; }
        internal IEnumerable<Toggle> Members() => Engine.behaviours.OfType<Toggle>().Where(t => t.group == this && t.isActiveAndEnabled).ToList();
        internal void TurnOthersOff(Toggle on) { foreach (var t in Members()) if (t != on) t.isOn = false; }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        [field: SerializeField] public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        [SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
        [SerializeField] bool m_WholeNumbers;
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value); } }
        public virtual float value { get => m_Value; set => Set(value); }
        void Set(float input)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (v == m_Value) return;
            m_Value = v;
            onValueChanged.Invoke(v);
        }
        internal override string Value() => "value=" + Engine.Show(value) + ", minValue=" + Engine.Show(minValue) + ", maxValue=" + Engine.Show(maxValue);
    }

    public class Dropdown : Selectable
    {
        [System.Serializable]
        public class OptionData
        {
            [field: SerializeField] public string text { get; set; }
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }
        public class DropdownEvent : UnityEvent<int> { }
        [field: SerializeField] public List<OptionData> options { get; set; } = new List<OptionData>();
        [field: SerializeField] public Text captionText { get; set; }
        [field: SerializeField] public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        [SerializeField] int m_Value;
        public int value { get => m_Value; set => Set(value); }
        void Set(int input)
        {
            if (options.Count == 0) return;
            int v = Mathf.Clamp(input, 0, options.Count - 1);
            // The value is clamped before it is compared, so an out-of-range value that clamps to
            // the current one changes nothing and raises no event; Unity compares first, then
            // clamps, refreshes and raises onValueChanged.
            if (v == m_Value) return;
            m_Value = v;
            RefreshShownValue();
            onValueChanged.Invoke(v);
        }
        public void AddOptions(List<string> texts) { options.AddRange(texts.Select(t => new OptionData(t))); RefreshShownValue(); }
        public void RefreshShownValue() { if (captionText != null) captionText.text = m_Value < options.Count ? options[m_Value].text ?? "" : ""; }
        internal override string Value() => "value=" + value + ", caption=" + Engine.Show(captionText != null ? captionText.text : m_Value < options.Count ? options[m_Value].text : "");
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        [field: SerializeField] public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        [field: SerializeField] public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        [SerializeField] string m_Text = "";
        public string text
        {
            get => m_Text;
            // Stored as given, apart from null becoming ""; Unity's InputField also strips "\0",
            // and applies its line type, character limit and content validation before storing.
            set { value = value ?? ""; if (m_Text == value) return; m_Text = value; onValueChanged.Invoke(value); }
        }
        internal override string Value() => "text=" + Engine.Show(text);
    }
}
