/*
 * Puts the translated string on a UI Text label.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TdF.Localization
{
    public class LocalizedText : LocalizedBase
    {
        [Header("Translating Object")]
        [SerializeField]
        protected Text label;

        protected override void ChangeText(string text)
        {
            // An unassigned label is skipped.
            if (label)
                label.text = text;
        }
    }
}
