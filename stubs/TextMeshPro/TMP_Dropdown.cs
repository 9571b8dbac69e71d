// Stand-in for TextMeshPro's dropdown and input field (TMPro): they hold their options, chosen value and
// text, raising onValueChanged when these change.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;

        public DropdownEvent onValueChanged = new DropdownEvent();

        public List<OptionData> options { get => m_Options; set => m_Options = value; }

        /// <summary>The chosen option's index, kept within the options.</summary>
        public int value
        {
            get => m_Value;
            set
            {
                // Unlike TextMeshPro, no caption is redrawn; the index is only clamped and stored,
                // so 5 with three options stores 2, raising the event unless 2 was already held.
                int newValue = m_Options.Count == 0 ? 0 : Mathf.Clamp(value, 0, m_Options.Count - 1);
                if (newValue == m_Value) return;
                m_Value = newValue;
                onValueChanged.Invoke(m_Value);
            }
        }
    }

    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] private string m_Text = "";

        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public string text
        {
            get => m_Text;
            set
            {
                string newText = value ?? "";
                if (newText == m_Text) return;
                m_Text = newText;
                onValueChanged.Invoke(m_Text);
            }
        }
    }
}
