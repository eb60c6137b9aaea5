/*
 * Drives a weather upgrade card. BuildCard hides every state panel, then shows the info, upgrade
 * or claim panel from the displayed level and from Weather service queries. It also picks a
 * background and an icon tier from that level. Refresh rebuilds the card from the stored
 * arguments. Every frame, Update runs a poll throttled to twice a second. When Level differs from
 * TargetLevel, the poll switches to a countdown with its speed-up cost, or to the claim panel once
 * the server time passes the end time. A tap asks TeamManagmentScreen to upgrade unless the card
 * is in a popup or thinking.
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
    public class WeatherCardView : MonoBehaviour
    {
        [SerializeField] private GameObject thinkingIcon;
        [SerializeField] private Image weatherIcon;
        [SerializeField] private TextMeshProUGUI nameLabel;
        [SerializeField] private TextMeshProUGUI nameLabelShadow;
        [SerializeField] private Image backgroundLeft;
        [SerializeField] private Image backgroundRight;
		/// <summary>
		/// Each icon list is indexed by tier: entry 0 is used below level 10, entry 1 for levels 10
		/// to 19, and entry 2 from level 20. Any list that is used must therefore hold three
		/// sprites before a level-20 card is built.
		/// </summary>
		[SerializeField] private List<Sprite> sunIcon;
		[SerializeField] private List<Sprite> fogIcon;
		[SerializeField] private List<Sprite> rainIcon;
		[SerializeField] private List<Sprite> snowIcon;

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
        public WeatherLevelingData Data;
        /// <summary>
        /// When this is set, its level is displayed instead of the current level.
        /// </summary>
        private WeatherLevelStaticData differentFromCurrentLevel;
        private bool showingForPopup;
        private bool thinking;
        
        /// <summary>
        /// The timer starts at 0, so the first poll runs immediately.
        /// </summary>
        private float updateStateTimer;

        void Update()
        {
            UpdateUpgradeState();
        }

        public void BuildCard( WeatherLevelingData data, WeatherLevelStaticData _differentFromCurrentLevel = null, bool forUpgradePopup = false )
        {
            Data = data;
            differentFromCurrentLevel = _differentFromCurrentLevel;
            showingForPopup = forUpgradePopup;

            nameLabelShadow.text = nameLabel.text = ServiceLocator.Instance.Weather.GetWeatherName(Data.StaticData.WeatherType);

            HideAllStates();

            // If both this override and the current level are null, only the name is set. Every
            // state panel stays hidden, and the icon and background keep whatever sprites they had
            // before.
            var levelToDisplay = differentFromCurrentLevel ?? data.GetCurrentLevelStaticDataAllowNull();
            if (levelToDisplay != null)
            {
                var levelReady = ServiceLocator.Instance.Weather.ToBeClaimed(Data);
                var canBeUpgraded = ServiceLocator.Instance.Weather.AreUpgradeRequirementsMet(Data);
                var atMaxLevel = ServiceLocator.Instance.Weather.IsAtMaxLevel(Data);
                

                // The info label shows in the popup or at max level. The upgrade panel needs no
                // popup, nothing to claim, and a level below max. The claim panel needs no popup,
                // something claimable, and a level below max.
                infoLabelParent.SetActive(forUpgradePopup || atMaxLevel);
                infoLabelLabel.text = atMaxLevel ? LocalizationManager.Instance.GetLocalizedString("ID_MAX_LEVEL_TRAINING") : LocalizationManager.Instance.GetLocalizedString("ID_LEVEL") + " " + levelToDisplay.Level;
                upgradeParent.SetActive(!forUpgradePopup && !levelReady && !atMaxLevel);
                // "{1}" becomes the displayed level plus one. For example, level 9 reads 10.
                upgradeToLevelLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_TRAIN_TO_LEVEL").Replace("{1}", (levelToDisplay.Level+1).ToString());
                inProgressParent.SetActive(false);
                lockedParent.SetActive(false);
                toClaimParent.SetActive(!forUpgradePopup && levelReady && !atMaxLevel );

				// Levels map to three background tiers: below 10 gives 1, 10 to 19 gives 5, and 20
				// or more gives 10. For example, level 12 gives 5, and level 25 passes both checks
				// and ends at 10.
				int bgLevel = 1;
				if( levelToDisplay.Level >= 10 )
					bgLevel = 5;
				if( levelToDisplay.Level >= 20 )
					bgLevel = 10;

                SpriteLoader.LoadSprite(backgroundLeft, "generic-action-card-assets", bgLevel.ToString() );
                SpriteLoader.LoadSprite(backgroundRight, "generic-action-card-assets", bgLevel.ToString());

				// The icon uses the same tier as the background, so the two always match.
				weatherIcon.sprite = GetWeatherIcon( Data.StaticData.WeatherType, bgLevel );
            }

            bool tutorialGlowActive = TutorialController.IsMandatoryTutorialInProgress() || PlayerProfile.Instance.ShouldTutorialGlowingBeShown();
            if (tutorialUpgradeButtonGlow != null)
                for (int i = 0; i < tutorialUpgradeButtonGlow.Count; i++)
                {
                    if (tutorialUpgradeButtonGlow[i] != null)
                        tutorialUpgradeButtonGlow[i].SetActive(tutorialGlowActive);
                }
        }

		private Sprite GetWeatherIcon( WeatherType weather, int bgLevel )
		{
			// The tier is turned back into a list index. A tier of 1, or any value other than 5 or
			// 10, maps to index 0, 5 maps to 1, and 10 maps to 2.
			var offset = 0;
			if ( bgLevel == 5 )
				offset = 1;
			if ( bgLevel == 10 )
				offset = 2;

			switch (weather)
			{
				case WeatherType.SUN: return sunIcon[offset];
				case WeatherType.FOG: return fogIcon[offset];
				case WeatherType.RAIN: return rainIcon[offset];
				case WeatherType.SNOW: return snowIcon[offset];
				// An unmatched weather type leaves the icon sprite null.
				default: return null;
			}
		}

        public void Refresh()
        {
            // Rebuilding hides the panels set by the poll until its next tick, up to 0.5 s later,
            // brings back the countdown or claim panel.
            BuildCard(Data, differentFromCurrentLevel, showingForPopup);
        }

        public void CardTapped()
        {
            if (showingForPopup)
                return;

            if (thinking)
                return;

            TeamManagmentScreen.TryToUpgradeWeather( Data );
        }
        
        void UpdateUpgradeState(bool force = false)
        {
            if ( !showingForPopup )
            {
                // Unscaled time keeps the poll running while the game is paused through timeScale.
                updateStateTimer -= Time.unscaledDeltaTime;
                if (updateStateTimer <= 0 || force)
                {
                    updateStateTimer = 0.5f;
                    thinkingIcon.SetActive(thinking);
                    // Equal levels mean no upgrade is pending, so the panels from BuildCard are
                    // left untouched.
                    if (Data.Level != Data.TargetLevel)
                    {
                        upgradeParent.SetActive(false);
                        // Server time decides the outcome: a future end time shows the countdown,
                        // and a past end time shows the claim panel.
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
            // label.
            inProgressCostLabel.gameObject.SetActive(speedUpCost > 0);
            inProgressCostIcon.gameObject.SetActive(speedUpCost > 0);
            inProgressCostFreeLabel.gameObject.SetActive(speedUpCost <= 0);
            var diff = endTime - ServerTime.Now;
            // Days are added into the hours. For example, 2 days, 1 h, 5 min and 9 s prints as
            // "49:05:09". D2 pads values to two digits without cutting longer ones.
            inProgressTimeLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}", diff.Days * 24 + diff.Hours, diff.Minutes, diff.Seconds);
        }

        /// <summary>
        /// The flag blocks CardTapped and shows the thinking icon. The poll re-syncs the icon on
        /// each tick.
        /// </summary>
        private void Think( bool toThink = true )
        {
            thinking = toThink;
            thinkingIcon.SetActive(thinking);
        }
    }
}
