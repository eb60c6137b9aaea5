/*
 * A toggle whose state lives in the serialized isOn field. Awake hooks the button's click to
 * Switch and draws the starting state. Switch flips isOn, redraws, and then calls onSwitch with
 * the new value. Refresh shows the matching label and the on or off indicator.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.UI
{
    /// <summary>
    /// An on/off switch: a tap flips it, shows the label of its state, and tells onSwitch.
    /// </summary>
    public class SwitchButton : MonoBehaviour
    {
        [SerializeField] private Button button;
        [SerializeField] private TextMeshProUGUI label;
        [SerializeField] private GameObject onIndicator;
        [SerializeField] private GameObject offIndicator;
        [SerializeField] private bool isOn;

        public Action<bool> onSwitch;

        /// <summary>
        /// Both labels start empty, so the label shows empty text until SetLabels is called.
        /// </summary>
        private string onLabel = string.Empty;
        private string offLabel = string.Empty;

        public bool IsOn
        {
            get { return isOn; }
        }

        void Awake()
        {
            if (button != null)
            {
                button.onClick.AddListener(Switch);
            }
            Refresh();
        }

        /// <summary>
        /// Redraws at once, so labels set after Awake appear without waiting for a toggle.
        /// </summary>
        public void SetLabels(string _onLabel, string _offLabel)
        {
            onLabel = _onLabel;
            offLabel = _offLabel;
            Refresh();
        }

        /// <summary>
        /// Calling this from code also fires onSwitch, just as a tap does.
        /// </summary>
        public void Switch()
        {
            isOn = !isOn;
            Refresh();
            // The listener runs after Refresh, so it sees the redrawn state; a null onSwitch is
            // skipped.
            if (onSwitch != null)
            {
                onSwitch(isOn);
            }
        }

        private void Refresh()
        {
            if (label != null)
            {
                label.text = isOn ? onLabel : offLabel;
            }
            if (onIndicator != null)
            {
                onIndicator.SetActive(isOn);
            }
            if (offIndicator != null)
            {
                offIndicator.SetActive(!isOn);
            }
        }
    }
}
