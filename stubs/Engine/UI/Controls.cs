// Stand-in of the Unity engine's UI controls: Selectable, Button, Slider, Dropdown, InputField.
// Setting a value raises the control's onValueChanged when the value changes.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>A UI control the user can use.</summary>
    public class Selectable : UIBehaviour
    {
        /// <summary>Whether the user can use it.</summary>
        public bool interactable { get; set; } = true;

        /// <summary>Gives it the input focus (the stand-in has no focus).</summary>
        public void Select()
        {
        }

        /// <summary>Sets field to value and raises changed when the value differs.</summary>
        private protected static void Change<T>(ref T field, T value, UnityEvent<T> changed)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                changed.Invoke(value);
            }
        }
    }

    /// <summary>A push button.</summary>
    public class Button : Selectable
    {
        /// <summary>Event of a click.</summary>
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        /// <summary>Raised by a click.</summary>
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    /// <summary>A slider of a float value.</summary>
    public class Slider : Selectable
    {
        /// <summary>Event of a value change.</summary>
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float current;

        /// <summary>Raised when value changes.</summary>
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        /// <summary>The value.</summary>
        public float value
        {
            get { return current; }
            set { Change(ref current, value, onValueChanged); }
        }
    }

    /// <summary>A list to choose one option from.</summary>
    public class Dropdown : Selectable
    {
        /// <summary>An option.</summary>
        [Serializable]
        public class OptionData
        {
            /// <summary>Text of the option.</summary>
            public string text { get; set; }
        }

        /// <summary>Event of a value change.</summary>
        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        private int current;

        /// <summary>Raised when value changes.</summary>
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        /// <summary>The options.</summary>
        public List<OptionData> options { get; set; } = new List<OptionData>();

        /// <summary>Index of the chosen option.</summary>
        public int value
        {
            get { return current; }
            set { Change(ref current, value, onValueChanged); }
        }

        /// <summary>Adds an option for each text.</summary>
        public void AddOptions(List<string> texts) => texts.ForEach(t => options.Add(new OptionData { text = t }));

        /// <summary>Closes the list of options (the stand-in never opens it).</summary>
        public void Hide()
        {
        }
    }

    /// <summary>A text box.</summary>
    public class InputField : Selectable
    {
        /// <summary>Event of a text change.</summary>
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        private string current = "";

        /// <summary>Raised when text changes.</summary>
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        /// <summary>The text typed.</summary>
        public string text
        {
            get { return current; }
            set { Change(ref current, value, onValueChanged); }
        }

        /// <summary>Starts editing (the stand-in has no keyboard).</summary>
        public void ActivateInputField()
        {
        }
    }
}
