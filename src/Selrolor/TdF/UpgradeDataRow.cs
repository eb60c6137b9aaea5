/*
 * SetData fills one benefit row and always makes it visible. All value texts share a unit suffix
 * chosen by the metric index. Both bar fractions are clamped before use. Show only toggles the
 * row's GameObject.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF
{
    /// <summary>
    /// One benefit row of an upgrade: name, current value, gain, and a bar showing the current
    /// value and the value after the upgrade (both 0 to 1 of the maximum).
    /// </summary>
    public class UpgradeDataRow : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI descriptionLabel;
        [SerializeField] private TextMeshProUGUI currentValueLabel;
        [SerializeField] private TextMeshProUGUI gainLabel;
        [SerializeField] private TextMeshProUGUI additionalGainLabel;
        [SerializeField] private Image currentValueBar;
        [SerializeField] private Image upgradedValueBar;
        [SerializeField] private GameObject staffIcon;
        // Text after the values, by the row's metric number.
        [SerializeField] private string[] metricSuffixes = new string[0];

        public void SetData(string description, string currentValue, string gain, float currentPercentage, float upgradedPercentage, int metric, string colorString = null, bool showStaffIcon = false, string additionalGain = null)
        {
            // The row is shown first, so any call to SetData makes it visible.
            Show(true);
            // A metric outside the array, such as -1 or the array length, gets no suffix.
            string suffix = metric >= 0 && metric < metricSuffixes.Length ? metricSuffixes[metric] : string.Empty;
            descriptionLabel.text = description;
            currentValueLabel.text = currentValue + suffix;
            // With a colour string such as "00FF00", written without the leading #, only the gain
            // text is wrapped in a TextMeshPro colour tag.
            gainLabel.text = string.IsNullOrEmpty(colorString) ? gain + suffix : "<color=#" + colorString + ">" + gain + suffix + "</color>";
            if (additionalGainLabel != null)
            {
                // An empty extra gain hides its label, but the text is still set, and a null extra
                // gain leaves only the suffix.
                additionalGainLabel.gameObject.SetActive(!string.IsNullOrEmpty(additionalGain));
                additionalGainLabel.text = additionalGain + suffix;
            }
            if (staffIcon != null)
            {
                staffIcon.SetActive(showStaffIcon);
            }
            if (currentValueBar != null)
            {
                // For example, 1.3 fills the bar completely and -0.2 shows it empty.
                currentValueBar.fillAmount = Mathf.Clamp01(currentPercentage);
            }
            if (upgradedValueBar != null)
            {
                // The upgraded bar is clamped the same way and is never compared with the current
                // bar.
                upgradedValueBar.fillAmount = Mathf.Clamp01(upgradedPercentage);
            }
        }

        public void Show(bool show)
        {
            gameObject.SetActive(show);
        }
    }
}
