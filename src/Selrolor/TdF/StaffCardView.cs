/*
 * Drives a staff upgrade card. BuildCard hides every state panel, then shows the info, upgrade or
 * claim panel based on the displayed level and on Staff service queries. Refresh rebuilds the card
 * from the stored arguments. Every frame, Update runs a poll throttled to twice a second. When
 * Level differs from TargetLevel, the poll swaps in a countdown with its speed-up cost, or the
 * claim panel once the server time passes the end time. A tap starts an upgrade through
 * TeamManagmentScreen. Cards built for a popup, and cards marked as thinking, ignore taps, and
 * popup cards also skip the poll.
 */
using System.Collections.Generic;
using TdF.Localization;
using TdF.Player;
using TdF.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF
{
	public class StaffCardView : MonoBehaviour
	{
		[SerializeField] private GameObject thinkingIcon;
		[SerializeField] private Image staffIcon;
		[SerializeField] private TextMeshProUGUI staffNameLabel;
		[SerializeField] private TextMeshProUGUI staffNameLabelShadow;
		[SerializeField] private Image backgroundLeft;
		[SerializeField] private Image backgroundRight;
		[SerializeField] private Sprite managerIcon;
		[SerializeField] private Sprite mechanicIcon;
		[SerializeField] private Sprite doctorIcon;
		[SerializeField] private Sprite coachIcon;

		[SerializeField] private GameObject upgradeParent;
		[SerializeField] private TextMeshProUGUI upgradeToLevelLabel;

		[SerializeField] private GameObject inProgressParent;
		[SerializeField] private TextMeshProUGUI inProgressCostLabel;
		[SerializeField] private Image inProgressCostIcon;
		[SerializeField] private TextMeshProUGUI inProgressCostFreeLabel;
		[SerializeField] private TextMeshProUGUI inProgressTimeLabel;

		[SerializeField] private GameObject lockedParent;
		[SerializeField] private GameObject toClaimParent;
		[SerializeField] private GameObject infoLabelParent;
		[SerializeField] private TextMeshProUGUI infoLabelLabel;
        [SerializeField] private List<GameObject> tutorialUpgradeButtonGlow;

        /// <summary>
        /// The field is public so that other code can read the card's data. The poll reads it every
        /// tick, so BuildCard must run before the first Update.
        /// </summary>
        public StaffLevelingData Data;
		/// <summary>
		/// When this is set, its level is displayed instead of the staff's current level.
		/// </summary>
		private StaffLevelStaticData differentFromCurrentLevel;
		private bool showingForPopup;
		private bool thinking;
        
        /// <summary>
        /// The timer starts at 0, so the first poll after enabling runs immediately.
        /// </summary>
        private float updateStateTimer;

        void Update()
        {
            UpdateUpgradeState();
        }

		public void BuildCard( StaffLevelingData data, StaffLevelStaticData _differentFromCurrentLevel = null, bool forUpgradePopup = false )
		{
			Data = data;
			differentFromCurrentLevel = _differentFromCurrentLevel;
			showingForPopup = forUpgradePopup;

			staffIcon.sprite = GetStaffIcon(data.StaticData.StaffType);
			staffNameLabelShadow.text = staffNameLabel.text = ServiceLocator.Instance.Staff.GetStaffName(Data.StaticData.StaffType);

			HideAllStates();

			// If both this override and the current level are null, only the icon and name are
			// filled in, and every state panel stays hidden.
			var levelToDisplay = differentFromCurrentLevel ?? data.GetCurrentLevelStaticDataAllowNull();
			if (levelToDisplay != null)
			{
				var levelReady = ServiceLocator.Instance.Staff.ToBeClaimed(Data);
				var canBeUpgraded = ServiceLocator.Instance.Staff.AreStaffUpgradeRequirementsMet(Data);
				var atMaxLevel = ServiceLocator.Instance.Staff.IsStaffAtMaxLevel(Data);

				// The panels follow these rules. The info label shows in the popup or at max
				// level. The upgrade panel shows outside the popup when nothing is waiting to be
				// claimed and the card is not at max. The claim panel shows outside the popup when
				// something is claimable and the card is not at max.
				infoLabelParent.SetActive(forUpgradePopup || atMaxLevel);
				infoLabelLabel.text = atMaxLevel ? LocalizationManager.Instance.GetLocalizedString("ID_MAX_LEVEL_TRAINING") : LocalizationManager.Instance.GetLocalizedString("ID_LEVEL") + " " + levelToDisplay.Level;
				upgradeParent.SetActive(!forUpgradePopup && !levelReady && !atMaxLevel);
				// "{1}" becomes the next level. For example, a displayed level of 3 gives 4.
				upgradeToLevelLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_TRAIN_TO_LEVEL").Replace("{1}", (levelToDisplay.Level + 1).ToString());
				inProgressParent.SetActive(false);
				lockedParent.SetActive(false);
				toClaimParent.SetActive(!forUpgradePopup && levelReady && !atMaxLevel);

				// The background sprite is chosen by the level number itself.
				SpriteLoader.LoadSprite(backgroundLeft, "generic-action-card-assets", levelToDisplay.Level.ToString());
				SpriteLoader.LoadSprite(backgroundRight, "generic-action-card-assets", levelToDisplay.Level.ToString());
			}

		    // The glow follows the tutorial state. Each list entry that is not null is switched on
		    // or off together.
		    bool tutorialGlowActive = TutorialController.IsMandatoryTutorialInProgress() || PlayerProfile.Instance.ShouldTutorialGlowingBeShown();
		    if (tutorialUpgradeButtonGlow != null)
		        for (int i = 0; i < tutorialUpgradeButtonGlow.Count; i++)
		        {
		            if (tutorialUpgradeButtonGlow[i] != null)
		                tutorialUpgradeButtonGlow[i].SetActive(tutorialGlowActive);
		        }
		}
		
		private Sprite GetStaffIcon( StaffType staff )
		{
			switch (staff)
			{
				case StaffType.MANAGER: return managerIcon;
				case StaffType.MECHANIC: return mechanicIcon;
				case StaffType.DOCTOR: return doctorIcon;
				case StaffType.COACH: return coachIcon;
				// An unmatched staff type leaves the icon sprite null.
				default: return null;
			}
		}

		public void Refresh()
		{
			// Rebuilding hides the panels that the poll had set. The poll puts back its countdown
			// or claim panel at its next tick, up to 0.5 s later.
			BuildCard(Data, differentFromCurrentLevel, showingForPopup);
		}

		public void CardTapped()
		{
			if (showingForPopup)
				return;

			if (thinking)
				return;

            TeamManagmentScreen.TryToUpgradeStaff(Data);
		}
        
        void UpdateUpgradeState(bool force = false)
		{
			if ( !showingForPopup )
			{
                // Unscaled time keeps the poll running while Time.timeScale is 0.
                updateStateTimer -= Time.unscaledDeltaTime;
                if (updateStateTimer <= 0 || force)
                {
                    updateStateTimer = 0.5f;
                    thinkingIcon.SetActive(thinking);
                    // Equal levels mean no upgrade is pending, so the panels from BuildCard stay
                    // as they are.
                    if (Data.Level != Data.TargetLevel)
                    {
                        upgradeParent.SetActive(false);
                        // This compares against server time, not device time. Once the end time
                        // has passed, the countdown gives way to the claim panel.
                        if (Data.UpgradeEndTime > ServerTime.Now)
                            SetInProgressState(Data.UpgradeEndTime, Data.GetSpeedUpCost());
                        else
                        {
                            inProgressParent.SetActive(false);
                            toClaimParent.SetActive(true);
                        }
                    }
                }
			}
		}

		private void HideAllStates()
		{
			infoLabelParent.SetActive(false);
			upgradeParent.SetActive(false);
			inProgressParent.SetActive(false);
			lockedParent.SetActive(false);
			toClaimParent.SetActive(false);
		}

		private void SetInProgressState( System.DateTime endTime, int speedUpCost )
		{
			// In a popup the countdown is filled in but stays hidden.
			inProgressParent.SetActive(!showingForPopup);
			
			inProgressCostLabel.text = speedUpCost.ToString();
			// A positive cost shows the number and its icon. A cost of zero or less shows the free
			// label instead.
			inProgressCostLabel.gameObject.SetActive(speedUpCost > 0);
			inProgressCostIcon.gameObject.SetActive(speedUpCost > 0);
			inProgressCostFreeLabel.gameObject.SetActive(speedUpCost <= 0);
			var diff = endTime - ServerTime.Now;
			// Days are folded into the hours. For example, 1 day, 2 h, 3 min and 4 s prints as
			// "26:03:04". D2 pads values to two digits, but allows more, so 100 hours prints three
			// digits.
			inProgressTimeLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}", diff.Days * 24 + diff.Hours, diff.Minutes, diff.Seconds);
		}

		/// <summary>
		/// The flag blocks CardTapped and is mirrored by the thinking icon. The poll also re-syncs
		/// the icon on every tick.
		/// </summary>
		private void Think( bool toThink = true )
		{
			thinking = toThink;
			thinkingIcon.SetActive(thinking);
		}
	}
}
