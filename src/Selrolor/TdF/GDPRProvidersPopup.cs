/*
 * A per-service consent list. Checkbox i stands for the GDPRDependantServices value i, so list
 * order in the Inspector must match the enum order. Refresh runs on enable and after each tap,
 * showing either the accepted or the declined image and a localized name for each service. Tapping
 * a checkbox switches that service between accepted and declined.
 */
using System.Collections.Generic;
using TMPro;
using TdF.Localization;
using UIManager;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF
{
    public class GDPRProvidersPopup : AbstractModalController
    {
        [SerializeField]
        private List<Button> checkboxesButtons = null;
        [SerializeField]
        private List<Image> checkboxesAccepted = null;
        [SerializeField]
        private List<Image> checkboxesDeclined = null;
        [SerializeField]
        private List<TextMeshProUGUI> checkboxesLabels = null;

        private void OnEnable()
        {
            Refresh();
        }

        public override void TransitionOut(IInteractiveElement _nextScreen = null, System.Collections.Generic.List<System.Action> callbacks = null)
        {
            Disable();
        }

        /// <summary>
        /// The index comes straight from the button's event and is cast to the enum, so it must
        /// equal the service's enum value.
        /// </summary>
        public void CheckboxTapped(int index)
        {
            GDPRDependantServices type = (GDPRDependantServices)index;
            if (Singleton<ServiceLocator>.Instance.GDPR.IsAccepted(type))
            {
                Singleton<ServiceLocator>.Instance.GDPR.SetDeclined(type);
            }
            else
            {
                Singleton<ServiceLocator>.Instance.GDPR.SetAccepted(type);
            }
            Refresh();
        }

        public void CloseTapped()
        {
            Close();
        }

        public void TermsOfServiceTapped()
        {
            UnityEngine.Application.OpenURL(Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_TERMS_OF_SERVICE_LINK"));
        }

        void Refresh()
        {
            // Stops at the shortest of the three lists. Example: with five accepted images, five
            // declined images and four labels, only the first four services are refreshed.
            for (int i = 0; i < checkboxesAccepted.Count && i < checkboxesDeclined.Count && i < checkboxesLabels.Count; ++i)
            {
                GDPRDependantServices type = (GDPRDependantServices)i;
                bool isAccepted = Singleton<ServiceLocator>.Instance.GDPR.IsAccepted(type);
                // Exactly one of the two images is visible for each service.
                checkboxesAccepted[i].gameObject.SetActive(isAccepted);
                checkboxesDeclined[i].gameObject.SetActive(!isAccepted);

                string textLabelName = string.Empty;
                // Maps each service to its localization key; an enum value with no case here
                // leaves the key unset.
                switch (type)
                {
                    case GDPRDependantServices.OGURY:
                        textLabelName = "ID_GDPR_POPUP_OGURY";
                        break;
                    case GDPRDependantServices.FACEBOOK:
                        textLabelName = "ID_GDPR_POPUP_FACEBOOK";
                        break;
                    case GDPRDependantServices.GAME_ANALYTICS:
                        textLabelName = "ID_GDPR_POPUP_GAME_ANALYTICS";
                        break;
                    case GDPRDependantServices.UNITY_ANALYTICS:
                        textLabelName = "ID_GDPR_POPUP_UNITY_ANALYTICS";
                        break;
                    case GDPRDependantServices.APPLOVIN:
                        textLabelName = "ID_GDPR_POPUP_APPLOVIN";
                        break;
                    default:
                        break;
                }

                checkboxesLabels[i].text = Singleton<LocalizationManager>.Instance.GetLocalizedString(textLabelName);
            }
        }
    }
}
