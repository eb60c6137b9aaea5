/*
 * A consent modal. On Start it finishes at once if the GDPR question was already asked. Accept and
 * Decline record all-accepted or all-declined through the GDPR service, then Finish notifies the
 * attacher, if one is assigned, and closes. The terms button opens a link taken from the
 * localization table.
 */
using Playlive;
using TdF.Localization;
using UIManager;

namespace Selrolor.TdF
{
    public class GDPRPopup : AbstractModalController
    {
        [UnityEngine.SerializeField]
        private PlayliveControllerAttacher playliveControllerAttacherReference = null;

        private void Start()
        {
            // Start runs only once per object, so this check happens only on the first activation.
            if (Singleton<ServiceLocator>.Instance.GDPR.IsGDPRQuestionAsked())
            {
                Finish();
            }
        }

        public override void TransitionOut(IInteractiveElement _nextScreen = null, System.Collections.Generic.List<System.Action> callbacks = null)
        {
            Disable();
        }

        public void AcceptTapped()
        {
            Singleton<ServiceLocator>.Instance.GDPR.SetAllAccepted();
            Finish();
        }

        public void DeclineTapped()
        {
            Singleton<ServiceLocator>.Instance.GDPR.SetAllDeclined();
            Finish();
        }

        /// <summary>
        /// The attacher is notified before Close, and this happens on every path that finishes the
        /// popup.
        /// </summary>
        private void Finish()
        {
            if (playliveControllerAttacherReference != null)
                    playliveControllerAttacherReference.GDPRAnswered();

            Close();
        }

        public void TermsOfServiceTapped()
        {
            UnityEngine.Application.OpenURL(Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_TERMS_OF_SERVICE_LINK"));
        }
    }
}
