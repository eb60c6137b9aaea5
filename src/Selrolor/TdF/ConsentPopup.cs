/*
 * Asks for consent before Facebook is connected, showing localized GDPR texts with agree and
 * decline buttons. Setup stores the two callbacks, fills every label, opens the popup through
 * ScreenManager and logs an analytics event. Each button closes the popup, logs the choice, then
 * runs the matching callback if one was given; only agreeing records acceptance with the GDPR
 * service.
 */
namespace Selrolor.TdF
{
    using System;
    using System.Text;
    using GameAnalyticsSDK;
    using TMPro;
    using UnityEngine;

    public class ConsentPopup : AbstractModalController
    {
        [SerializeField]
        private TextMeshProUGUI title;

        [SerializeField]
        private TextMeshProUGUI description1;

        [SerializeField]
        private TextMeshProUGUI description2;

        [SerializeField]
        private TextMeshProUGUI description3;

        [SerializeField]
        private TextMeshProUGUI buttonAcceptLabel;

        [SerializeField]
        private TextMeshProUGUI buttonDeclineLabel;

        /// <summary>
        /// Either callback may be null; the tap handlers check before invoking.
        /// </summary>
        private Action callbackAgree;

        private Action callbackDecline;

        public void Setup(Action _callbackAgree, Action _callbackDecline)
        {
            callbackAgree = _callbackAgree;
            callbackDecline = _callbackDecline;

            title.text = Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_GDPR_CONSENT_BEFORE_FACEBOOK_TITLE");
            buttonAcceptLabel.text = Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_GDPR_CONSENT_BEFORE_FACEBOOK_AGREE");
            buttonDeclineLabel.text = Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_GDPR_CONSENT_BEFORE_FACEBOOK_DECLINE");
            description1.text = Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_GDPR_CONSENT_BEFORE_FACEBOOK_DESCRIPTION_1");

            // Description 2 joins four strings, with blank lines after the first and second and a
            // single line break before the last.
            StringBuilder _description2 = new StringBuilder(100);
            _description2.Append(Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_GDPR_CONSENT_BEFORE_FACEBOOK_DESCRIPTION_2"));
            _description2.Append("\n\n");
            _description2.Append(Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_GDPR_CONSENT_BEFORE_FACEBOOK_DESCRIPTION_3"));
            _description2.Append("\n\n");
            _description2.Append(Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_GDPR_CONSENT_BEFORE_FACEBOOK_DESCRIPTION_4"));
            _description2.Append("\n");
            _description2.Append(Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_GDPR_CONSENT_BEFORE_FACEBOOK_DESCRIPTION_5"));

            description2.text = _description2.ToString();
            description3.text = Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_GDPR_CONSENT_BEFORE_FACEBOOK_DESCRIPTION_6");

            // The popup opens itself here, so callers only need to call Setup.
            ScreenManager.Instance.OpenInteractiveElement(this);

            GameAnalytics.NewDesignEvent("GDPR:BeforeFBConnect:PopupOpen");
        }

        public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, System.Collections.Generic.List<Action> callbacks = null)
        {
            // Transitioning out only disables the popup, without running the base transition.
            Disable();
        }

        public void AgreeTapped()
        {
            // Close runs first, acceptance is recorded next and the callback runs last, so the
            // callback sees consent already stored for Facebook.
            Close();
            Singleton<ServiceLocator>.Instance.GDPR.SetAccepted(GDPRDependantServices.FACEBOOK);
            GameAnalytics.NewDesignEvent("GDPR:BeforeFBConnect:Agreed");
            if (callbackAgree != null)
            {
                callbackAgree();
            }
        }

        public void DeclineTapped()
        {
            Close();
            // Declining records nothing with the GDPR service; it only logs the event and then
            // runs the callback.
            GameAnalytics.NewDesignEvent("GDPR:BeforeFBConnect:Declined");
            if (callbackDecline != null)
            {
                callbackDecline();
            }
        }
    }
}
