/*
 * Presents a cyclist awarded by a special event as a card inside a modal. The title and
 * description texts depend on whether the reward was already given. Each Setup replaces the
 * previous card with a fresh instance of the prefab, so the modal holds at most one card.
 * SetTrainedRiderState can later change the texts and the card's level label. Confirm, cancel and
 * Escape all just close the modal.
 */
using Selrolor.TdF;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Selrolor.TdF
{
    public class SpecialEventCyclistRewardInfoModal : AbstractModalController
    {
        [SerializeField]
        private TextMeshProUGUI titleLabel;
        [SerializeField]
        private TextMeshProUGUI descriptionLabel;

        [SerializeField]
        private GameObject cyclistPromotionParent;
        [SerializeField]
        private GameObject cyclistCardPrefab;

        /// <summary>
        /// The card built by the last Setup; null until then.
        /// </summary>
        private CyclistCardView cyclistCardView;

        protected override void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                this.Close();
            }
        }

        public void Setup(CyclistStaticData cyclist, bool alreadyGiven = false)
        {
            // A null cyclist leaves the modal unchanged and unopened.
            if (cyclist != null)
            {
                this.titleLabel.text = Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString(alreadyGiven ? "ID_SPECIAL_EVENT_SPECIAL_REWARD_GIVEN_TITLE" : "ID_SPECIAL_EVENT_SPECIAL_REWARD_TITLE");
                // {1} in the localized description is replaced with the cyclist's name.
                this.descriptionLabel.text = Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString(alreadyGiven ? "ID_SPECIAL_EVENT_SPECIAL_REWARD_GIVEN_DESCRIPTION" : "ID_SPECIAL_EVENT_SPECIAL_REWARD_DESCRIPTION").Replace("{1}", cyclist.Name);

                if (this.cyclistCardView != null)
                {
                    // Destroyed immediately, so the old card is gone before the new one is added
                    // under the same parent.
                    DestroyImmediate(this.cyclistCardView.gameObject);
                }

                this.cyclistCardView = GameObject.Instantiate(this.cyclistCardPrefab, this.cyclistPromotionParent.transform).GetComponent<CyclistCardView>();

                // First sibling places the card before any other children of that parent.
                this.cyclistCardView.transform.SetAsFirstSibling();

                Helpers.ResetAnchorsPositionAndSize(this.cyclistCardView.GetComponent<RectTransform>());

                this.cyclistCardView.IsForScoutingPopup = true;

                // The card is built from a new CyclistData with a null second argument, then its
                // action button is disabled so the card only displays.
                this.cyclistCardView.buildCard(new CyclistData(cyclist, null), true);
                this.cyclistCardView.actionButton.enabled = false;
                this.cyclistCardView.ShowBottomLevelValue();

                ScreenManager.Instance.OpenInteractiveElement(this);
            }
        }

        public void SetTrainedRiderState(string title, string description, int trainingLevel)
        {
            this.titleLabel.text = title;
            this.descriptionLabel.text = description;

            // Without a card, only the texts change.
            if (this.cyclistCardView != null)
            {
                this.cyclistCardView.OverrideBottomLevelLabel(trainingLevel);
            }
        }

        public void ConfirmTapped()
        {
            this.Close();
        }

        public void CancelTapped()
        {
            this.Close();
        }

        public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, List<Action> callbacks = null)
        {
            // Closing only disables the modal; the arguments are ignored.
            this.Disable();
        }
    }
}
