/*
 * Base for UI components that display the translation of stringKey and refresh it when the
 * language changes. The first refresh waits for Start, while later enables refresh at once and
 * subscribe to OnLanguageChanged until disabled. Subclasses override ChangeText to put the string
 * on their own widget.
 */
using UnityEngine;

namespace TdF.Localization
{
    public class LocalizedBase : MonoBehaviour
    {
        [Header("Localization")]
        [SerializeField]
        protected string stringKey = string.Empty;

        private bool started;

        protected virtual void OnEnable()
        {
            LocalizationManager.Instance.OnLanguageChanged += UpdateText;
            // Before Start has run, the refresh is left to Start, so the first enable doesn't
            // refresh twice.
            if (started)
                UpdateText();
        }

        protected virtual void Start()
        {
            started = true;
            UpdateText();
        }

        protected virtual void OnDisable()
        {
            // The null check covers the manager already being gone when this component is
            // disabled.
            if (LocalizationManager.Instance != null)
                LocalizationManager.Instance.OnLanguageChanged -= UpdateText;
        }

        protected virtual void ChangeText(string text)
        {
        }

        protected virtual void UpdateText()
        {
            ChangeText(LocalizationManager.Instance.GetLocalizedString(stringKey));
        }
    }
}
