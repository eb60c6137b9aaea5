/*
 * Shows a popup listing received bike parts and, optionally, the team names they came from. Setup
 * fills the part views and the names label, then hands the popup to ScreenManager to open it.
 * Escape, confirm and cancel all close it, and its transition out only disables it.
 */
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine;




namespace Selrolor.TdF
{
    public class BikePartsReceivedInfoPopup : AbstractModalController
    {
        [SerializeField]    private List<BikePartRewardViewWithLevel> bikePartElements = default;
        [SerializeField]    private GameObject topBikePartsLine = default;
        [SerializeField]    private GameObject bottomBikePartsLine = default;
        [SerializeField]    private TextMeshProUGUI giversNamesLabel = default;
        


        /// <summary>
        /// Escape closes the popup the same way the confirm and cancel buttons do.
        /// </summary>
        protected override void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Close();
            }
        }

        /// <summary>
        /// A null or empty parts list returns without touching the views and without opening the
        /// popup.
        /// </summary>
        public void Setup(List<BikePartItemReward> bikePartsToGive, List<string> giversTeamNames = null)
        {
            if (bikePartsToGive != null && bikePartsToGive.Count > 0)
            {
                // The top row appears only for three or more parts and the bottom row for two or
                // more, so a single part shows neither row.
                topBikePartsLine.SetActive(bikePartsToGive.Count > 2);
                bottomBikePartsLine.SetActive(bikePartsToGive.Count >= 2);

                // Every view is hidden first so that views left over from an earlier, larger call
                // do not stay visible.
                for (int i = 0; i < bikePartElements.Count; i++)
                {
                    bikePartElements[i].SetActive(false);
                }

                for (int i = 0; i < bikePartsToGive.Count; i++)
                {
                    // Parts beyond the number of available views are not shown.
                    if (i < bikePartElements.Count)
                    {
                        bikePartElements[i].SetData(bikePartsToGive[i].Item.Type, bikePartsToGive[i].Item.Level, bikePartsToGive[i].Quantity, true, false);
                    }
                }

                // With no names the label is hidden, but its text is still set to the prefix
                // below.
                giversNamesLabel.gameObject.SetActive(giversTeamNames != null && giversTeamNames.Count > 0);

                string namesInfo = Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_RECEIVED_FROM") + " ";

                if (giversTeamNames != null && giversTeamNames.Count > 0)
                {
                    for (int i = 0; i < giversTeamNames.Count; i++)
                    {
                        namesInfo += giversTeamNames[i];

                        // At most three names are listed: the loop stops right after the third, so
                        // ["A","B","C","D"] gives "A, B, C".
                        if (i >= 2)
                        {
                            break;
                        }
                        else if (i + 1 < giversTeamNames.Count)
                        {
                            namesInfo += ", ";
                        }
                    }
                }

                giversNamesLabel.text = namesInfo;

                ScreenManager.Instance.OpenInteractiveElement(this);
            }
        }

        public void ConfirmTapped()
        {
            Close();
        }

        public void CancelTapped()
        {
            Close();
        }

        /// <summary>
        /// Closing only disables the popup; the next screen and callbacks passed in are ignored
        /// here.
        /// </summary>
        public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, List<System.Action> callbacks = null)
        {
            Disable();
        }
    }
}
