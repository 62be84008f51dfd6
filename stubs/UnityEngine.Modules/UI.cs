// Stand-in for UnityEngine.UI (controls and graphics) and UnityEngine (Canvas, Font): plain engine replacement so the game's scripts run on .NET; setting a control's value raises its event.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>
    /// Only value 3 is named here, while Unity also names Normal 0, Bold 1 and Italic 2, so the
    /// default value 0 prints as "0".
    /// </summary>
    public enum FontStyle { BoldAndItalic = 3 }

    public class Font : Object { }

    public class Canvas : Behaviour
    {
        /// <summary>
        /// The body is empty, so nothing is recalculated, whereas in Unity this call forces every
        /// canvas to update its content.
        /// </summary>
        public static void ForceUpdateCanvases() { }
        public float scaleFactor { get; set; } = 1f;
    }
}

namespace UnityEngine.UI
{
    public struct Navigation
    {
        /// <summary>
        /// Unity's None (0), Horizontal (1) and Vertical (2) are missing, so a default Navigation
        /// has a mode of 0 with no name.
        /// </summary>
        public enum Mode { Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
    }

    public class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public virtual bool raycastTarget { get; set; } = true;
    }

    public class MaskableGraphic : Graphic
    {
        [Serializable] public class CullStateChangedEvent : UnityEvent<bool> { }
        private CullStateChangedEvent m_OnCullStateChanged;
        public CullStateChangedEvent onCullStateChanged { get => UnityEventBase.Own(ref m_OnCullStateChanged, this); set => m_OnCullStateChanged = value; }
    }

    public class Image : MaskableGraphic
    {
        private float m_FillAmount = 1f;
        public Sprite sprite { get; set; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class Text : MaskableGraphic
    {
        private string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
        public ColorBlock colors { get; set; } = new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.white };
        public virtual void Select() { if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject); }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        private ButtonClickedEvent m_OnClick;
        public ButtonClickedEvent onClick { get => UnityEventBase.Own(ref m_OnClick, this); set => m_OnClick = value; }
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        private bool m_IsOn;
        private ToggleEvent m_OnValueChanged;
        public ToggleEvent onValueChanged { get => UnityEventBase.Own(ref m_OnValueChanged, this); set => m_OnValueChanged = value; }
        public bool isOn { get => m_IsOn; set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); } }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        private float m_MinValue, m_MaxValue = 1f, m_Value;
        private bool m_WholeNumbers;
        private SliderEvent m_OnValueChanged;
        public SliderEvent onValueChanged { get => UnityEventBase.Own(ref m_OnValueChanged, this); set => m_OnValueChanged = value; }
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value); } }
        public virtual float value { get => m_Value; set => Set(value); }
        private void Set(float input)
        {
            float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            onValueChanged.Invoke(v);
        }
    }

    public class InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        private string m_Text = "";
        private OnChangeEvent m_OnValueChanged;
        public OnChangeEvent onValueChanged { get => UnityEventBase.Own(ref m_OnValueChanged, this); set => m_OnValueChanged = value; }
        public string text { get => m_Text; set { string v = value ?? ""; if (m_Text == v) return; m_Text = v; onValueChanged.Invoke(v); } }
    }

    public class Dropdown : Selectable
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        [Serializable]
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }
        private class OptionDataList { public object owner; public List<OptionData> options = new List<OptionData>(); }
        private OptionDataList m_Options;
        private int m_Value;
        private DropdownEvent m_OnValueChanged;
        public Text captionText;
        public DropdownEvent onValueChanged { get => UnityEventBase.Own(ref m_OnValueChanged, this); set => m_OnValueChanged = value; }
        public List<OptionData> options
        {
            get
            {
                if (m_Options == null || !ReferenceEquals(m_Options.owner, this))
                    m_Options = new OptionDataList { owner = this, options = m_Options != null ? new List<OptionData>(m_Options.options) : new List<OptionData>() };
                return m_Options.options;
            }
        }
        public int value
        {
            get => m_Value;
            set
            {
                if (options.Count == 0) return;
                int v = Mathf.Clamp(value, 0, options.Count - 1);
                if (m_Value == v) return;
                m_Value = v;
                RefreshShownValue();
                onValueChanged.Invoke(v);
            }
        }
        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = m_Value >= 0 && m_Value < options.Count ? options[m_Value].text ?? "" : "";
        }
        public void AddOptions(List<OptionData> list) { options.AddRange(list); RefreshShownValue(); }
        public void AddOptions(List<string> list) { foreach (var s in list) options.Add(new OptionData(s)); RefreshShownValue(); }
        public void ClearOptions() { options.Clear(); m_Value = 0; RefreshShownValue(); }
    }

    /// <summary>
    /// Only the two axis flags exist, and nothing is scrolled, unlike Unity's ScrollRect, which
    /// moves its content.
    /// </summary>
    public class ScrollRect : UIBehaviour
    {
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
    }

    /// <summary>
    /// No clipping happens here, while Unity's RectMask2D clips its child graphics to its
    /// rectangle.
    /// </summary>
    public class RectMask2D : UIBehaviour { }
}
