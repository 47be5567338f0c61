/*
 * Turns a Slider into an on/off switch with a coloured background, treating a value of 1 as
 * checked and anything else as unchecked. Clicks flip the value, ValueChanged recolours the
 * background and raises checkedChanged, and the valueChanged flag keeps one user action from
 * changing the value twice.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Assets.Scripts.UI
{
    [Serializable]
    public class VTCheckedChangedEvent : UnityEvent<bool>
    {
    }

    public class VTToggle : MonoBehaviour, IPointerClickHandler
    {
        public Image background;
        public Slider slider;

        public VTCheckedChangedEvent checkedChanged;

        private const float ValueChecked = 1.0f;
        private const float ValueUnchecked = 0.0f;

        /// <summary>
        /// Set by ValueChanged. A click that arrives while it is set only clears it instead of
        /// flipping, because the value has already changed.
        /// </summary>
        private bool valueChanged = false;

        private static readonly Color ColorDisabled = Color.gray;
        private static readonly Color ColorChecked = VTColor.Green;
        private static readonly Color ColorUnchecked = VTColor.Orange;

        /// <summary>
        /// Backed by the slider's interactable flag. Disabling greys the background; enabling
        /// leaves the colour as it is until ValueChanged or SetChecked sets it.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return slider.interactable;
            }

            set
            {
                if (Enabled == value)
                    return;

                if (!value)
                    SetDisabled();

                slider.interactable = value;
            }
        }

        void Start()
        {
            if (!Enabled)
            {
                background.color = ColorDisabled;
            }
        }

        /// <summary>
        /// Only a value of exactly 1 counts as checked; listeners receive the new state as a bool.
        /// </summary>
        public void ValueChanged(float value)
        {
            valueChanged = true;

            background.color = value == ValueChecked ? ColorChecked : ColorUnchecked;
            checkedChanged.Invoke(value == ValueChecked);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!Enabled)
                return;

            if (valueChanged)
            {
                valueChanged = false;
                return;
            }

            slider.value = slider.value == ValueChecked ? ValueUnchecked : ValueChecked;
            // The flip's own ValueChanged must not swallow the next click.
            valueChanged = false;
        }
        /// <summary>
        /// Does nothing while the toggle is disabled.
        /// </summary>
        public void SetChecked(bool isOn)
        {
            if (!Enabled)
                return;

            // Setting slider.value may also raise ValueChanged; its flag is cleared, as no click
            // caused it.
            slider.value = isOn ? ValueChecked : ValueUnchecked;
            valueChanged = false;
            background.color = slider.value == ValueChecked ? ColorChecked : ColorUnchecked;
        }

        private void SetDisabled()
        {
            background.color = ColorDisabled;
        }
    }
}
