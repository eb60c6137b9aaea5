/*
 * Shows a modal for upgrading one of five subjects: a weather level, a staff member, an action, a
 * cyclist's training, or a cyclist's bike. It can show the subject before an upgrade, after an
 * upgrade is ready to claim, or at its maximum level. Each SetDataFor method first calls Reset,
 * which clears every subject field and hides all card parents. It then stores one subject and
 * fills the title, cost, timer, benefit rows and requirement rows. Last, it calls
 * SetCorrectPopupState to pick the buttons and their colours. Confirming, through onConfirm or a
 * bike part selection, goes through CheckConfirmButton. When requirements are met or the popup is
 * for claiming, that method runs the inherited confirmCallback and closes. Open and Close move the
 * staff tutorial forward at fixed steps while the popup shows the manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TdF;
using TdF.ResourcesManagement;
using Selrolor.Playlive.Services;
using Selrolor.Playlive.Entities;
using TMPro;
using TdF.Localization;
using Tutorial;
using Selrolor.FenvaLin;

namespace Selrolor.TdF {
    /// <summary>
    /// Relies on AbstractModalController for the opened flag, confirmCallback and the base Open and
    /// Close behaviour.
    /// </summary>
    public class UpgradePopup : AbstractModalController {

        /// <summary>
        /// Prefabs for the four card views. Each is instantiated into its matching parent only the
        /// first time that mode is used, and the card is reused after that.
        /// </summary>
        [SerializeField] private GameObject cyclistCardPrefab;
        [SerializeField] private GameObject actionCardPrefab;
        [SerializeField] private GameObject staffCardPrefab;
        [SerializeField] private GameObject weatherCardPrefab;

        [SerializeField] private Transform weatherCardParent;
        [SerializeField] private Transform staffCardParent;
        [SerializeField] private Transform actionCardParent;
        [SerializeField] private Transform cyclistCardParent;

        /// <summary>
        /// Cached card instances. They stay null until their mode is first shown, and every later
        /// SetDataFor call rebuilds them in place.
        /// </summary>
        private WeatherCardView weatherCard;
        private StaffCardView staffCard;
        private ActionCardView actionCard;
        private CyclistCardView cyclistCard;

        [SerializeField] private TextMeshProUGUI topLabel;
        [SerializeField] private GameObject closeButton;

        /// <summary>
        /// Benefit rows, filled by index. Each mode fills as many rows as it needs from index 0 and
        /// hides the rest.
        /// </summary>
        [SerializeField] private List<UpgradeDataRow> upgradeDataRows;

        [SerializeField] private GameObject requirementsParent;
        /// <summary>
        /// Requirement rows, filled in list order by SetRequirements. Rows past the requirement
        /// count are hidden.
        /// </summary>
        [SerializeField] private List<RequirementsDataRow> requirementsDataRows;

        /// <summary>
        /// Bike part chooser. It is visible only in bike mode when not claiming, and Awake and
        /// Reset hide it otherwise.
        /// </summary>
        [SerializeField] private BikeManagementController bikeManagement;

        /// <summary>
        /// Holds the regular action buttons. Bike mode hides it while the part chooser is up and
        /// shows it again when claiming.
        /// </summary>
        [SerializeField] private GameObject buttonParent;
        [SerializeField] private GameObject buttonToTrainWithCostParent;
        [SerializeField] private TextMeshProUGUI softLabel;
        [SerializeField] private TextMeshProUGUI bikeSoftLabel;
        [SerializeField] private TextMeshProUGUI timerLabel;

        [SerializeField] private GameObject buttonToClaimParent;
        [SerializeField] private TextMeshProUGUI claimButtonLabel;

        [SerializeField] private Image buttonBackgroudImage;
        [SerializeField] private Image bikeButtonBackgroudImage;
        [SerializeField] private Sprite defaultButtonSprite;
        [SerializeField] private Sprite lockedButtonSprite;

        [SerializeField] private GameObject loader;

        /// <summary>
        /// Glow objects around the buttons. They are on only while a mandatory tutorial is in
        /// progress, and null entries are skipped.
        /// </summary>
        [SerializeField]
        private List<GameObject> buttonGlow;

        private bool thinking = false;
        /// <summary>
        /// True when the popup shows a finished upgrade waiting to be collected. In that case the
        /// confirm action runs even if requirements are not met.
        /// </summary>
        private bool forClaiming = false;

        private WeatherLevelingData weatherData;
        private StaffLevelingData staffData;
        private ActionLevelingData actionData;
        private CyclistData cyclistData;

        /// <summary>
        /// Both training and bike mode store cyclistData, so these flags tell
        /// UpgradePossibleRequirementsMet which manager to ask. isForMaxed is stored only in bike
        /// mode, so that later part switches can reuse it.
        /// </summary>
        private bool isForTraining = false;
        private bool isForBike = false;
        private bool isForMaxed = false;

        /// <summary>
        /// Called after a bike part upgrade is confirmed through the part chooser.
        /// </summary>
        private SelectedBikePartToUpgrade upgradeSelectedCallback;

        /// <summary>
        /// Gives -1 when no cyclist is stored, as in weather, staff or action mode.
        /// </summary>
        public int CyclistId {
            get {
                return cyclistData != null ? cyclistData.StaticData.CyclistId : -1;
            }
        }


        public delegate void SelectedBikePartToUpgrade(CyclistData cyclistData, BikePartItem partItem, System.Action callback);

        /// <summary>
        /// Hides the part chooser at startup, so it appears only when SetDataForBike turns it on.
        /// </summary>
        private void Awake() {
            bikeManagement.gameObject.SetActive(false);
        }

        public override void Start() {
            base.Start();

            loader.SetActive(false);

        }

        /// <summary>
        /// Inside the staff tutorial with the manager shown, opening moves step 0 to 1. Opening the
        /// claim view moves step 2 to 3.
        /// </summary>
        public override void Open(UnityEngine.Object param = null) {
            base.Open(param);

            loader.SetActive(false);

            // The tutorial only moves forward when the active tutorial is the staff one and this
            // popup shows the manager.
            if (Tutorial.TutorialController.Instance.CurrentTutorialData != null &&
               Tutorial.TutorialController.Instance.CurrentTutorialData.StaticData.TutorialType == TutorialType.STAFF &&
                IsShowingForStaffManager()) {

                if (Tutorial.TutorialController.Instance.CurrentTutorialData.CurrentStep == 0) {
                    Tutorial.TutorialController.Instance.CurrentTutorialData.NextStep();
                }

                if (Tutorial.TutorialController.Instance.CurrentTutorialData.CurrentStep == 2 && forClaiming) {
                    Tutorial.TutorialController.Instance.CurrentTutorialData.NextStep();
                }
            }
        }

        /// <summary>
        /// Together with Open, gives the sequence: open the hire popup (0→1), close it (1→2), open
        /// the claim popup (2→3), close it (3→4).
        /// </summary>
        public override void Close(UnityEngine.Object param = null) {
            // A second Close, for example after CheckConfirmButton has already closed the popup,
            // returns here so tutorial steps are not advanced twice.
            if (!opened)
                return;
            base.Close(param);

            loader.SetActive(false);

            if (Tutorial.TutorialController.Instance.CurrentTutorialData != null &&
               Tutorial.TutorialController.Instance.CurrentTutorialData.StaticData.TutorialType == TutorialType.STAFF &&
                IsShowingForStaffManager()) {

                if (Tutorial.TutorialController.Instance.CurrentTutorialData.CurrentStep == 1) {
                    Tutorial.TutorialController.Instance.CurrentTutorialData.NextStep();
                }

                if (Tutorial.TutorialController.Instance.CurrentTutorialData.CurrentStep == 3 && forClaiming) {
                    Tutorial.TutorialController.Instance.CurrentTutorialData.NextStep();
                }
            }
        }

        /// <summary>
        /// The bool result is ignored here; it matters only for BikeUpgradeSelected.
        /// </summary>
        public override void onConfirm() {
            CheckConfirmButton();
        }

        /// <summary>
        /// Returns true when the confirm action ran. If requirements are unmet and the popup is not
        /// for claiming, every requirement row is asked to blink and the popup stays open. Example:
        /// an unmet upgrade with three requirement rows blinks the ones not met and returns false.
        /// </summary>
        private bool CheckConfirmButton() {
            bool makeAction = false;
            bool blinkRequirements = false;
            bool requirementsMet = UpgradePossibleRequirementsMet();

            if (requirementsMet || forClaiming) {
                makeAction = true;
            } else if (!requirementsMet) {
                blinkRequirements = true;
            }

            if (blinkRequirements && requirementsDataRows != null) {
                for (int i = 0; i < requirementsDataRows.Count; ++i) {
                    requirementsDataRows[i].BlinkIfRequirementNotMet();
                }
            }

            // The sound and loader come first, then the caller's confirm callback, then Close.
            // Close turns the loader off again.
            if (makeAction) {
                SoundManager.Instance.PlaySound("BUY");
                thinking = true;
                loader.SetActive(true);
                if (confirmCallback != null) {
                    confirmCallback();
                }
                Close();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Also used to choose the button sprite and handed to the bike part chooser. Any mandatory
        /// tutorial, or the staff tutorial up to step 3 with the manager shown, counts as met.
        /// </summary>
        private bool UpgradePossibleRequirementsMet() {
            if (TutorialController.IsMandatoryTutorialInProgress()) {
                return true;
            }

            if (Tutorial.TutorialController.Instance.CurrentTutorialData != null &&
              Tutorial.TutorialController.Instance.CurrentTutorialData.StaticData.TutorialType == TutorialType.STAFF &&
               IsShowingForStaffManager() && Tutorial.TutorialController.Instance.CurrentTutorialData.CurrentStep <= 3) {

                return true;
            }

            // Subjects are tested in a fixed order: weather, staff, action, training, bike. Reset
            // clears all of them first, so only the current one can match. With no subject stored
            // the result is false.
            if (weatherData != null) {
                return ServiceLocator.Instance.Weather.AreUpgradeRequirementsMet(weatherData);
            } else if (staffData != null) {
                return ServiceLocator.Instance.Staff.AreStaffUpgradeRequirementsMet(staffData);
            } else if (actionData != null) {
                return ActionsLevelingManager.Instance.CanUpgradeActionRequirementsMet(actionData);
            } else if (cyclistData != null && isForTraining) {
                return TrainingManager.Instance.RequirementsForUpgradeMet(cyclistData);
            } else if (cyclistData != null && isForBike) {
                return BikeManager.Instance.AreUpgradeRequirementsMet(cyclistData);
            }


            return false;
        }


        /// <summary>
        /// Sets up bike mode. Before claiming, the part chooser handles selection and benefit rows
        /// show current values with no gain. When claiming, the chooser is swapped for the cyclist
        /// card, and rows show the part just installed.
        /// </summary>
        public void SetDataForBike(CyclistData _cyclistData, bool _forClaiming = false, bool forMaxed = false, SelectedBikePartToUpgrade _upgradeSelectedCallback = null, BikePartType partType = BikePartType.FRAME) {
            Reset();

            upgradeSelectedCallback = _upgradeSelectedCallback;

            forClaiming = _forClaiming;
            cyclistData = _cyclistData;
            isForBike = true;
            isForMaxed = forMaxed;

            // The chooser supplies its own action, so the regular buttons stay hidden unless the
            // popup is for claiming.
            buttonParent.SetActive(false);

            bikeManagement.gameObject.SetActive(true);
            // The chooser receives, in order: the selection handler, getters for the bike and the
            // cyclist id, the part-type change handler, the requirement check, and a close action.
            bikeManagement.Reset(BikeUpgradeSelected, GetSelectedCyclistBike, GetSelectedBikeCyclistId, ChangedBikPartType, UpgradePossibleRequirementsMet, () => {
                Close();
            });

            // Requirements are shown only when an upgrade is still to be paid for.
            requirementsParent.SetActive(!forClaiming && !forMaxed);

            BikeData bikeDataToUse = cyclistData.BikeData;

            if (TutorialController.IsMandatoryTutorialInProgress() && forClaiming) {
                // During the mandatory tutorial claim, the bike is given temporary levels so the
                // rows show an upgraded part. They are reverted with null after the display is
                // built.
                bikeDataToUse.AssignDifferentLevels(new int[] { 2, 1, 1, 1, 1 });
            }

            if (forMaxed) {
                topLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_BIKE_UPGRADED_TO_MAX").Replace("{1}", "<color=#606060FF>" + cyclistData.StaticData.Name + "</color>");
            } else {
                // {2} is the bike's overall upgrade level, or "1" when the cyclist or bike data is
                // missing.
                topLabel.text = LocalizationManager.Instance.GetLocalizedString(forClaiming ? "ID_BIKE_UPGRADE_AFTER" : "ID_BIKE_UPGRADE_BEFORE").Replace("{1}", "<color=#606060FF>" + cyclistData.StaticData.Name + "</color>").Replace("{2}", cyclistData != null && cyclistData.BikeData != null ? cyclistData.BikeData.GetOverallUpgradesLevel().ToString() : "1");
            }
            bool bikeDataIsNull = bikeDataToUse == null;


            if (!bikeDataIsNull) {
                int i = 0;
                // The i-th BikeParamType value maps to the i-th row. Values past the row count are
                // skipped, and the next-level effect is 0 because no part is selected yet.
                foreach (BikeParamType val in Enum.GetValues(typeof(BikeParamType))) {
                    if (i < upgradeDataRows.Count) {

                        float currDisplayBikeEffect = Helpers.GeBikeParamWithMechanic(bikeDataToUse, val);
                        float maxBikeDisplayEffect = Helpers.GeBikeParamMax(val);

                        float nextLevelDisplayEffect = 0;

                        float nextLevelAdditionalDisplayEffect = 0;

                        SetUpgradeBenefitsRow(forMaxed, currDisplayBikeEffect, maxBikeDisplayEffect, nextLevelDisplayEffect, i, LocalizationManager.Instance.GetLocalizedString(Helpers.GetBikeParamName(val)), 0, "35CED5FF", false, false, true, nextLevelAdditionalDisplayEffect);
                    }
                    ++i;
                }

                for (int i2 = i; i2 < upgradeDataRows.Count; ++i2) {
                    upgradeDataRows[i2].Show(false);
                }

                // A negative level is clamped to 0. A level at or past the end of the requirement
                // list gives null, and SetRequirements then hides the section. Example: level 3
                // with a list of 3 entries shows no requirements.
                int currentLevel = bikeDataToUse.GetOverallUpgradesLevel();
                if (currentLevel < 0) currentLevel = 0;

                UpgradeRequirementsListData reqCurrentLevel = (currentLevel >= 0 && currentLevel < GameDataManager.Instance.BikeUpgradeRequirementsList.Count) ? GameDataManager.Instance.BikeUpgradeRequirementsList[currentLevel] : null;
                SetRequirements(reqCurrentLevel != null ? reqCurrentLevel.RequirementsList : null);
            }

            // Affordability is passed as false here, so the cost label starts red outside claim or
            // maxed views. Part selection later recomputes it through
            // SetSpecificBikePartUpgradeData.
            SetCorrectPopupState(false, bikeDataIsNull, forClaiming, forMaxed);

            if (forClaiming) {
                // With showForPreviousLevel, the part looked up is the one just installed. Its
                // gain is shown on top of the pre-upgrade value.
                SetSpecificBikePartUpgradeData(partType, forClaiming);

                buttonParent.SetActive(true);

                bikeManagement.gameObject.SetActive(false);
                cyclistCardParent.gameObject.SetActive(true);
                if (cyclistCard == null) {
                    cyclistCard = Instantiate(cyclistCardPrefab, cyclistCardParent).GetComponent<CyclistCardView>();
                    cyclistCard.isNoActionPossible = true;
                    Helpers.ResetAnchorsPositionAndSize(cyclistCard.transform.GetComponent<RectTransform>());
                }
                cyclistCard.buildCard(cyclistData, true);
                cyclistCard.actionButton.enabled = false;
            }

            if (TutorialController.IsMandatoryTutorialInProgress() && forClaiming) {
                bikeDataToUse.AssignDifferentLevels(null);
            }

            // The bike-parts info popup is requested only in upgrade view, when the league shows
            // that info and at least one part is unaffordable.
            if (cyclistData != null && ServiceLocator.Instance.Info.BikePartsInfo_ShouldDisplay(cyclistData.StaticData.LeagueLevel)) {
                bool cantAffordUpgradeBecauseOfBikeParts = BikeManager.Instance.CantAffordUpgradeBecauseOfBikeParts(cyclistData) > 0;
                if (!forClaiming && !forMaxed && cantAffordUpgradeBecauseOfBikeParts) {
                    ServiceLocator.Instance.Info.BikePartsInfo_DisplayInfoPopupIfNeeded(cyclistData.StaticData.LeagueLevel);
                }
            }
        }

        /// <summary>
        /// Called by the part chooser when the part type changes. The nothing flag means no part is
        /// selected, which zeroes the gains shown.
        /// </summary>
        private void ChangedBikPartType(BikePartType type, bool nothing) {
            SetSpecificBikePartUpgradeData(type, false, nothing);
        }


        /// <summary>
        /// Reads the stored cyclist's bike, not a parameter. It finds the part after the current
        /// level of the given type, or the current part when showing the previous level. Then it
        /// gets the whole-bike upgrade item for that part and fills cost, timer and rows from it.
        /// </summary>
        private void SetSpecificBikePartUpgradeData(BikePartType type, bool showForPreviousLevel = false, bool unselected = false) {
            BikeData bikeDataToUse = cyclistData != null ? cyclistData.BikeData : null;

            bool haveEnoughSoftCurrency = false;
            bool bikeDataIsNull = bikeDataToUse == null;


            if (!bikeDataIsNull) {

                BikePartItem nextPart = GameDataManager.Instance.BikeStaticData.GetNextPart(type, cyclistData.BikeData.GetCurrentLevel(type) - (showForPreviousLevel ? 1 : 0));
                BikeUpgradeItem nextWhole = BikeManager.Instance.FindBikeUpgradeFromBikePart(nextPart);

                int upgradeCost = nextWhole.UpgradeStartPriceSoftCurrency;
                softLabel.text = upgradeCost.ToString();
                // Affordability compares the upgrade's start price with the player's soft
                // currency. A price equal to the balance counts as affordable.
                haveEnoughSoftCurrency = upgradeCost <= Singleton<global::TdF.Player.PlayerInventory>.Instance.SoftCurrencyAmount;

                int upgradeTime = nextWhole.UpgradeTime;

                // The mandatory tutorial always shows a 30-second upgrade, whatever the data says.
                if (TutorialController.IsMandatoryTutorialInProgress()) {
                    upgradeTime = 30;
                }
                TimeSpan t = TimeSpan.FromSeconds(upgradeTime);
                // Days are folded into the hour field, so the text can exceed 24 hours. Example:
                // 90061 seconds is 1 day 1 h 1 min 1 s, shown as "25:01:01".
                timerLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}", t.Days * 24 + t.Hours, t.Minutes, t.Seconds);


                // The mechanic's staff effect is used as a multiplier on each part influence. The
                // result is shown as a separate staff-icon gain.
                float machanicBonus = ServiceLocator.Instance.Staff.GetCurrentStaffEffect(StaffType.MECHANIC);


                int i = 0;
                foreach (BikeParamType val in Enum.GetValues(typeof(BikeParamType))) {
                    if (i < upgradeDataRows.Count) {

                        float currDisplayBikeEffect = Helpers.GeBikeParamWithMechanic(bikeDataToUse, val);
                        float maxBikeDisplayEffect = Helpers.GeBikeParamMax(val);


                        float nextLevelDisplayEffect = 0;

                        // Only these four parameter types take a value from the upgrade item; any
                        // other type keeps a gain of 0.
                        if (val == BikeParamType.AERODYNAMICS_EFFECT) {
                            nextLevelDisplayEffect = nextWhole.AerodynamicsEffectInfluence;
                        }
                        if (val == BikeParamType.FLAT_EFFECT) {
                            nextLevelDisplayEffect = nextWhole.FlatEffectInfluence;
                        }
                        if (val == BikeParamType.MOUNTAIN_EFFECT) {
                            nextLevelDisplayEffect = nextWhole.MountainEffectInfluence;
                        }
                        if (val == BikeParamType.FINISHING_EFFECT) {
                            nextLevelDisplayEffect = nextWhole.FinishingEffectInfluence;
                        }

                        if (unselected) {
                            nextLevelDisplayEffect = 0;
                        }

                        // Example: influence 4 with mechanic bonus 0.25 gives a mechanic part of
                        // 1, so the row shows +4 and a staff-icon +1.0.
                        float machanicPart = nextLevelDisplayEffect * machanicBonus;

                        // When claiming, the new part's influence and its mechanic share are taken
                        // off the current value. Example: current 20, influence 4, bonus 0.25
                        // gives 15, then +4 and +1.
                        currDisplayBikeEffect -= showForPreviousLevel ? nextLevelDisplayEffect + machanicPart : 0;

                        SetUpgradeBenefitsRow(isForMaxed, currDisplayBikeEffect, maxBikeDisplayEffect, nextLevelDisplayEffect, i, LocalizationManager.Instance.GetLocalizedString(Helpers.GetBikeParamName(val)), 0, "35CED5FF", false, machanicPart > 0, true, machanicPart);
                    }
                    ++i;
                }

                for (int i2 = i; i2 < upgradeDataRows.Count; ++i2) {
                    upgradeDataRows[i2].Show(false);
                }
            }

            // Unlike the first bike setup, this uses real affordability and the stored isForMaxed.
            SetCorrectPopupState(haveEnoughSoftCurrency, bikeDataIsNull, forClaiming, isForMaxed);

        }

        /// <summary>
        /// Sets up training mode. Benefit rows show each skill's static value plus the mean of the
        /// flat and mountain training benefits. They are compared against the league's maximum
        /// training benefit.
        /// </summary>
        public void SetDataForTraining(CyclistData _cyclistData, bool _forClaiming = false, bool forMaxed = false) {
            Reset();

            forClaiming = _forClaiming;
            cyclistData = _cyclistData;
            isForTraining = true;

            buttonParent.SetActive(true);

            cyclistCardParent.gameObject.SetActive(true);
            requirementsParent.SetActive(!forClaiming && !forMaxed);

            int cardLevelToUse = cyclistData.TrainingData.CardLevel;

            // In this tutorial's claim view the title shows the next card level, since the
            // displayed upgrade is one level ahead.
            if (TutorialController.OUTGAME_TUTORIAL_III && forClaiming) {
                cardLevelToUse++;
            }

            if (cyclistCard == null) {
                cyclistCard = Instantiate(cyclistCardPrefab, cyclistCardParent).GetComponent<CyclistCardView>();
                cyclistCard.isNoActionPossible = true;
                Helpers.ResetAnchorsPositionAndSize(cyclistCard.transform.GetComponent<RectTransform>());
            }
            cyclistCard.buildCard(cyclistData, true);
            cyclistCard.actionButton.enabled = false;

            if (forMaxed) {
                topLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_RIDER_TRAINED_TO_MAX").Replace("{1}", "<color=#606060FF>" + cyclistData.StaticData.Name + "</color>");
            } else {
                topLabel.text = LocalizationManager.Instance.GetLocalizedString(forClaiming ? "ID_TRAINING_TITLE_AFTER" : "ID_TRAINING_TITLE_BEFORE").Replace("{1}", "<color=#606060FF>" + cyclistData.StaticData.Name + "</color>").Replace("{2}", cardLevelToUse.ToString());
            }

            // LeagueLevel counts from 1, while the training data list counts from 0. Example:
            // league 1 uses list index 0.
            int leagueIndex = (int)cyclistData.StaticData.LeagueLevel - 1;

            // When claiming, "next" becomes the current level and "current" the previous one. The
            // rows then show the improvement just earned.
            TrainingBenefits nextLevelBenefits = forClaiming ? TrainingManager.Instance.GetCurrentBenefitsForCyclist(cyclistData.StaticData.CyclistId) : TrainingManager.Instance.GetNextLevelBenefitsForCyclist(cyclistData.StaticData.CyclistId);
            TrainingBenefits currentBenefits = forClaiming ? TrainingManager.Instance.GetPrevLevelBenefitsForCyclist(cyclistData.StaticData.CyclistId) : TrainingManager.Instance.GetCurrentBenefitsForCyclist(cyclistData.StaticData.CyclistId);
            TrainingBenefits theTopBenefits = TrainingManager.Instance.GetMaxLevelBenefitForLeague(cyclistData.StaticData.LeagueLevel);

            // The tutorial claim shows the upcoming level instead. It raises the card's overall
            // value by the rounded-up mean of flat and mountain benefits. Example: flat 3 and
            // mountain 4 average 3.5, so the card shows +4.
            if (TutorialController.OUTGAME_TUTORIAL_III && forClaiming) {
                nextLevelBenefits = TrainingManager.Instance.GetNextLevelBenefitsForCyclist(cyclistData.StaticData.CyclistId);
                currentBenefits = TrainingManager.Instance.GetCurrentBenefitsForCyclist(cyclistData.StaticData.CyclistId);

                cyclistCard.OverrideOverallLevel(cyclistData.GetOverallValueAsInt() + Mathf.CeilToInt(((nextLevelBenefits.FlatBenefit + nextLevelBenefits.MountainBenefit) / 2f)));
            }

            bool haveEnoughSoftCurrency = true;
            bool trainingBenefitsIsNull = nextLevelBenefits == null || currentBenefits == null;


            if (!trainingBenefitsIsNull) {

                // The price and duration come from the entry at the current card level in the
                // league's list. A level past the list's end gives 0.
                uint upgradeCost = TrainingManager.Instance.TrainingStaticDataList[leagueIndex].Count > currentBenefits.CardLevel ? TrainingManager.Instance.TrainingStaticDataList[leagueIndex][currentBenefits.CardLevel].SoftCurrencyPrice : 0;
                softLabel.text = upgradeCost.ToString();
                haveEnoughSoftCurrency = upgradeCost <= Singleton<global::TdF.Player.PlayerInventory>.Instance.SoftCurrencyAmount;

                uint upgradeTime = TrainingManager.Instance.TrainingStaticDataList[leagueIndex].Count > currentBenefits.CardLevel ? TrainingManager.Instance.TrainingStaticDataList[leagueIndex][currentBenefits.CardLevel].DurationInSeconds : 0;

                if (TutorialController.IsMandatoryTutorialInProgress()) {
                    upgradeTime = 30;
                }
                TimeSpan t = TimeSpan.FromSeconds(upgradeTime);
                timerLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}", t.Days * 24 + t.Hours, t.Minutes, t.Seconds);

                int i = 0;
                // A game-data multiplier applied only to displayed benefits; it defaults to 1.
                float visualMultipler = GameDataManager.Instance.GetSimpleDataFloat("training_benefit_visual_multiplier", 1f);

                foreach (SkillSetSubType val in Enum.GetValues(typeof(SkillSetSubType))) {
                    if (i < upgradeDataRows.Count) {
                        // Example with multiplier 1: current flat 2 and mountain 4 add 3 to the
                        // skill. Next flat 4 and mountain 6 add 5, so the row shows a gain of 2.
                        float currMaxBenefit = (Helpers.GetCyclistSkillStaticData(cyclistData, val) + ((currentBenefits.FlatBenefit * visualMultipler + currentBenefits.MountainBenefit * visualMultipler) / 2f));
                        float theTopBenefit = (Helpers.GetCyclistSkillStaticData(cyclistData, val) + ((theTopBenefits.FlatBenefit * visualMultipler + theTopBenefits.MountainBenefit * visualMultipler) / 2f));
                        float nextLevelBenefit = ((nextLevelBenefits.FlatBenefit * visualMultipler - currentBenefits.FlatBenefit * visualMultipler + (nextLevelBenefits.MountainBenefit * visualMultipler - currentBenefits.MountainBenefit * visualMultipler)) / 2);
                        SetUpgradeBenefitsRow(forMaxed, currMaxBenefit, theTopBenefit, nextLevelBenefit, i, LocalizationManager.Instance.GetLocalizedString(Helpers.GetCyclistSkillName(val)), 0, null, false, false, true, 0, true);
                    }
                    ++i;
                }

                for (int i2 = i; i2 < upgradeDataRows.Count; ++i2) {
                    upgradeDataRows[i2].Show(false);
                }

                // The requirement lookup uses the stored card level, not the tutorial-adjusted
                // one. Out of range gives null, which hides the section.
                int currentLevel = cyclistData.TrainingData.CardLevel;
                UpgradeRequirementsListData reqCurrentLevel = (currentLevel >= 0 && currentLevel < GameDataManager.Instance.RiderUpgradeRequirementsList.Count) ? GameDataManager.Instance.RiderUpgradeRequirementsList[currentLevel] : null;
                SetRequirements(reqCurrentLevel != null ? reqCurrentLevel.RequirementsList : null);

            }

            SetCorrectPopupState(haveEnoughSoftCurrency, trainingBenefitsIsNull, forClaiming, forMaxed);
        }

        /// <summary>
        /// Sets up weather mode. It shows two stats, energy and speed. Each stat fills two rows
        /// with the same numbers and different labels.
        /// </summary>
        public void SetDataForWeather(WeatherLevelingData _data, bool _forClaiming = false, bool forMaxed = false) {
            Reset();

            forClaiming = _forClaiming;
            weatherData = _data;

            buttonParent.SetActive(true);

            weatherCardParent.gameObject.SetActive(true);

            bool free = false;

            if (free && Tutorial.TutorialController.Instance.CurrentTutorialData.CurrentStep >= 2 && Tutorial.TutorialController.Instance.CurrentTutorialData.CurrentStep <= 3) {
                forClaiming = true;
            }

            requirementsParent.SetActive(!forClaiming && !forMaxed);

            if (weatherCard == null) {
                weatherCard = Instantiate(weatherCardPrefab, weatherCardParent).GetComponent<WeatherCardView>();
                Helpers.ResetAnchorsPositionAndSize(weatherCard.transform.GetComponent<RectTransform>());
            }

            // During a mandatory tutorial claim, the title shows one level higher.
            int levelToUse = weatherData.Level;

            if (TutorialController.IsMandatoryTutorialInProgress() && forClaiming) {
                levelToUse++;
            }


            if (forMaxed) {
                topLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_WEATHER_UPGRADED_TO_MAX").Replace("{1}", "<color=#606060FF>" + ServiceLocator.Instance.Weather.GetWeatherName(weatherData.StaticData.WeatherType) + "</color>");
            } else {
                topLabel.text = LocalizationManager.Instance.GetLocalizedString(forClaiming ? "ID_UPGRADE_WEATHER_DONE_TITLE" : "ID_UPGRADE_WEATHER").Replace("{1}", levelToUse.ToString()).Replace("{2}", "<color=#606060FF>" + ServiceLocator.Instance.Weather.GetWeatherName(weatherData.StaticData.WeatherType) + "</color>");
            }

            // Claiming shows the level data just reached. Otherwise it shows the next level's
            // data, and at the top level that is null, which leads to the uninitialised view.
            WeatherLevelStaticData levelStaticData = forClaiming ? weatherData.GetCurrentLevelStaticDataAllowNull() : weatherData.GetNextLevelStaticDataAllowNull();

            if (TutorialController.IsMandatoryTutorialInProgress() && forClaiming) {
                levelStaticData = weatherData.GetNextLevelStaticDataAllowNull();
            }


            weatherCard.BuildCard(weatherData, levelStaticData);

            bool haveEnoughSoftCurrency = true;
            bool weatherLevelIsNull = levelStaticData == null;

            if (!weatherLevelIsNull) {
                softLabel.text = free ? LocalizationManager.Instance.GetLocalizedString("ID_FREE") : levelStaticData.PriceSoft.ToString();
                haveEnoughSoftCurrency = free ? true : levelStaticData.PriceSoft <= Singleton<global::TdF.Player.PlayerInventory>.Instance.SoftCurrencyAmount;

                int upgradeTime = free ? 0 : levelStaticData.UpgradeTimeInSeconds;
                TimeSpan t = TimeSpan.FromSeconds(upgradeTime);
                timerLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}", t.Days * 24 + t.Hours, t.Minutes, t.Seconds);

                int lastValue = 0;

                // i is 0 for energy and 1 for speed, and each adds two rows, so at most four rows
                // are filled. Example: six rows fill indices 0–3 and hide 4–5.
                for (int i = 0; i < upgradeDataRows.Count && i < 2; ++i) {
                    // When claiming, the starting value is the effect at the level before
                    // levelToUse. The gain then shows the upgrade just done.
                    int lastBenefitValue = forClaiming ? weatherData.GetDisplayEffect(i == 0, levelToUse - 1) : weatherData.GetCurrentDisplayEffect(i == 0);
                    int currentBenefitValueMax = weatherData.GetTotalDisplayEffectValue(i == 0);
                    int nextLevelBenefit = (int)(i == 0 ? levelStaticData.StaminaBonusDisplayVal : levelStaticData.SpeedBonusDisplayVal);

                    SetUpgradeBenefitsRow(forMaxed, lastBenefitValue, currentBenefitValueMax, nextLevelBenefit, lastValue, LocalizationManager.Instance.GetLocalizedString(i == 0 ? "ID_WEATHER_UPGRADE_BENEFIT_ENERGY_1" : "ID_WEATHER_UPGRADE_BENEFIT_SPEED_1"), 3);
                    lastValue++;

                    SetUpgradeBenefitsRow(forMaxed, lastBenefitValue, currentBenefitValueMax, nextLevelBenefit, lastValue, LocalizationManager.Instance.GetLocalizedString(i == 0 ? "ID_WEATHER_UPGRADE_BENEFIT_ENERGY_2" : "ID_WEATHER_UPGRADE_BENEFIT_SPEED_2"), 3);
                    lastValue++;
                }

                for (int i2 = lastValue; i2 < upgradeDataRows.Count; ++i2) {
                    upgradeDataRows[i2].Show(false);
                }

                SetRequirements(free? null : levelStaticData.GetRequirements());
            }

            SetCorrectPopupState(haveEnoughSoftCurrency, weatherLevelIsNull, forClaiming, forMaxed);
        }

        /// <summary>
        /// Sets up staff mode. It has its own free path during the staff tutorial: no price, no
        /// timer, no requirements, and always affordable.
        /// </summary>
        public void SetDataForStaff(StaffLevelingData _data, bool _forClaiming = false, bool forMaxed = false) {
            Reset();

            forClaiming = _forClaiming;
            staffData = _data;

            buttonParent.SetActive(true);

            staffCardParent.gameObject.SetActive(true);


            // IsShowingForStaffManager reads staffData, so it has to be assigned before this
            // check.
            bool free = Tutorial.TutorialController.Instance.CurrentTutorialData != null &&
                           Tutorial.TutorialController.Instance.CurrentTutorialData.StaticData.TutorialType == TutorialType.STAFF &&
                           IsShowingForStaffManager() &&
                           Tutorial.TutorialController.Instance.CurrentTutorialData.CurrentStep <= 3;

            // At tutorial steps 2 and 3 the manager popup is forced into the claim view, whatever
            // the caller passed.
            if (free && Tutorial.TutorialController.Instance.CurrentTutorialData.CurrentStep >= 2 && Tutorial.TutorialController.Instance.CurrentTutorialData.CurrentStep <= 3) {
                forClaiming = true;
            }


            requirementsParent.SetActive(!forClaiming && !forMaxed);

            if (staffCard == null) {
                staffCard = Instantiate(staffCardPrefab, staffCardParent).GetComponent<StaffCardView>();
                Helpers.ResetAnchorsPositionAndSize(staffCard.transform.GetComponent<RectTransform>());
            }
            int levelToUse = staffData.Level;
            if (TutorialController.IsMandatoryTutorialInProgress() && forClaiming) {
                levelToUse++;
            }

            if (forMaxed) {
                topLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_STAFF_UPGRADED_TO_MAX").Replace("{1}", "<color=#606060FF>" + ServiceLocator.Instance.Staff.GetStaffName(staffData.StaticData.StaffType) + "</color>");
            } else {
                topLabel.text = LocalizationManager.Instance.GetLocalizedString(forClaiming ? "ID_UPGRADE_STAFF_DONE_TITLE" : "ID_UPGRADE_STAFF").Replace("{1}", levelToUse.ToString()).Replace("{2}", "<color=#606060FF>" + ServiceLocator.Instance.Staff.GetStaffName(staffData.StaticData.StaffType) + "</color>");
            }

            StaffLevelStaticData levelStaticData = forClaiming ? staffData.GetCurrentLevelStaticDataAllowNull() : staffData.GetNextLevelStaticDataAllowNull();

            if (TutorialController.IsMandatoryTutorialInProgress() && forClaiming) {
                levelStaticData = staffData.GetNextLevelStaticDataAllowNull();
            }

            staffCard.BuildCard(staffData, levelStaticData);

            bool haveEnoughSoftCurrency = true;
            bool staffLevelIsNull = levelStaticData == null;

            if (!staffLevelIsNull) {
                softLabel.text = free ? LocalizationManager.Instance.GetLocalizedString("ID_FREE") : levelStaticData.PriceSoft.ToString();
                haveEnoughSoftCurrency = free ? true : levelStaticData.PriceSoft <= Singleton<global::TdF.Player.PlayerInventory>.Instance.SoftCurrencyAmount;

                int upgradeTime = free ? 0 : levelStaticData.UpgradeTimeInSeconds;
                TimeSpan t = TimeSpan.FromSeconds(upgradeTime);
                timerLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}", t.Days * 24 + t.Hours, t.Minutes, t.Seconds);

                // The gain is the level's benefit value minus the starting effect. Example:
                // benefit 20 and current effect 15 give +5.
                int lastBenefitValue = forClaiming ? staffData.GetEffect(levelToUse - 1) : staffData.GetCurrentEffect();
                int currentBenefitValueMax = staffData.GetTotalEffectValue();
                int nextLevelBenefit = (int)levelStaticData.BenefitValue - lastBenefitValue;
                List<string> list = ServiceLocator.Instance.Staff.GetStaffBenefitsNames(staffData.StaticData.StaffType);
                int lastValue = 0;
                // One row per benefit name from the staff service, all with the same numbers. For
                // the manager, the shown value is offset by 100. Example: an effect of 15 displays
                // as 115.
                for (int i = 0; i < upgradeDataRows.Count && i < list.Count; ++i) {
                    SetUpgradeBenefitsRow(forMaxed, lastBenefitValue, currentBenefitValueMax, nextLevelBenefit, lastValue, LocalizationManager.Instance.GetLocalizedString(list[i]), levelStaticData.BenefitParamsMetric, null, staffData.StaticData.StaffType == StaffType.MANAGER);
                    lastValue++;
                }

                for (int i2 = lastValue; i2 < upgradeDataRows.Count; ++i2) {
                    upgradeDataRows[i2].Show(false);
                }

                SetRequirements(free ? null : levelStaticData.GetRequirements());
            }

            SetCorrectPopupState(haveEnoughSoftCurrency, staffLevelIsNull, forClaiming, forMaxed);
        }

        /// <summary>
        /// Sets up action mode. Each effect parameter of the level data gets its own row, with its
        /// own loc id and metric.
        /// </summary>
        public void SetDataForAction(ActionLevelingData _data, bool _forClaiming = false, bool forMaxed = false) {
            Reset();

            forClaiming = _forClaiming;
            actionData = _data;

            buttonParent.SetActive(true);

            actionCardParent.gameObject.SetActive(true);
            requirementsParent.SetActive(!forClaiming && !forMaxed);

            if (actionCard == null) {
                actionCard = Instantiate(actionCardPrefab, actionCardParent).GetComponent<ActionCardView>();
                Helpers.ResetAnchorsPositionAndSize(actionCard.transform.GetComponent<RectTransform>());
            }

            int levelToUse = actionData.Level;

            if (TutorialController.IsMandatoryTutorialInProgress() && forClaiming) {
                levelToUse++;
            }

            if (forMaxed) {
                topLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_ACTION_UPGRADED_TO_MAX").Replace("{1}", "<color=#606060FF>" + CyclistStateHandler.GetActionNameLonger(actionData.StaticData.ActionType, false) + "</color>");
            } else {
                topLabel.text = LocalizationManager.Instance.GetLocalizedString(forClaiming ? "ID_UPGRADE_ACTION_DONE_TITLE" : "ID_UPGRADE_ACTION").Replace("{1}", levelToUse.ToString()).Replace("{2}", "<color=#606060FF>" + CyclistStateHandler.GetActionNameLonger(actionData.StaticData.ActionType, false) + "</color>");
            }

            ActionLevelStaticData levelStaticData = forClaiming ? actionData.GetCurrentLevelStaticDataAllowNull() : actionData.GetNextLevelStaticDataAllowNull();

            if (TutorialController.IsMandatoryTutorialInProgress() && forClaiming) {
                levelStaticData = actionData.GetNextLevelStaticDataAllowNull();
            }

            actionCard.BuildCard(actionData, levelStaticData);

            bool haveEnoughSoftCurrency = true;
            bool actionLevelIsNull = levelStaticData == null;

            if (!actionLevelIsNull) {
                softLabel.text =  levelStaticData.PriceSoft.ToString();
                haveEnoughSoftCurrency =levelStaticData.PriceSoft <= Singleton<global::TdF.Player.PlayerInventory>.Instance.SoftCurrencyAmount;

                int upgradeTime = levelStaticData.UpgradeTimeInSeconds;

                // The mandatory tutorial always shows a 30-second upgrade.
                if (TutorialController.IsMandatoryTutorialInProgress()) {
                    upgradeTime = 30;
                }
                TimeSpan t = TimeSpan.FromSeconds(upgradeTime);
                timerLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}", t.Days * 24 + t.Hours, t.Minutes, t.Seconds);

                int lastValue = 0;
                // The loop stops at the shortest of the rows, the effect values and the effect loc
                // ids. So the loop index and lastValue advance together.
                for (int i = 0; i < upgradeDataRows.Count && i < levelStaticData.EffectParamsValuesList.Count && i < levelStaticData.EffectParamsLocIdList.Count; ++i) {
                    int lastBenefitValue = forClaiming ? actionData.GetEffect(i, levelToUse - 1) : actionData.GetCurrentEffect(i);
                    int currentBenefitValueMax = actionData.GetTotalEffectValue(i);
                    int nextLevelBenefit = i >= 0 && i < levelStaticData.EffectParamsValuesList.Count ? levelStaticData.EffectParamsValuesList[i] : 0;


                    // Parameters whose total effect is 0 get a hidden row instead of a bar.
                    if (currentBenefitValueMax > 0) {
                        SetUpgradeBenefitsRow(forMaxed, lastBenefitValue, currentBenefitValueMax, nextLevelBenefit, lastValue, LocalizationManager.Instance.GetLocalizedString(levelStaticData.EffectParamsLocIdList[i]), levelStaticData.EffectParamsMetric[i]);
                    } else {
                        upgradeDataRows[i].Show(false);
                    }

                    lastValue++;
                }

                for (int i2 = lastValue; i2 < upgradeDataRows.Count; ++i2) {
                    upgradeDataRows[i2].Show(false);
                }

                SetRequirements(levelStaticData.GetRequirements());
            }

            SetCorrectPopupState(haveEnoughSoftCurrency, actionLevelIsNull, forClaiming, forMaxed);
        }

        /// <summary>
        /// Bars are fractions of totalEffect. The first bar is the current value, and the second is
        /// the current value plus both gains. Maxed forces a full first bar and zero gains.
        /// Example: current 30, gain 10, total 80 gives 0.375 and 0.5.
        /// </summary>
        private void SetUpgradeBenefitsRow(bool forMaxed, float currentEffect, float totalEffect, float upgradeEffect, int indexBenefits, string description, int metric, string colorString = null, bool startAt100Percent = false, bool showStaffIcon = false, bool displayDecimal = false, float additionalUpgradeEffect = 0, bool forceDecimal = false) {
            if (forMaxed) {
                currentEffect = totalEffect;
                upgradeEffect = 0;
                additionalUpgradeEffect = 0;
            }

            float currentValuePercentage = currentEffect / totalEffect;
            float totalValuePercentage = (currentEffect + upgradeEffect + additionalUpgradeEffect) / totalEffect;

            // When the current value is above the total, the ratios are inverted so the bars stay
            // at or below 1. Example: current 50 and total 40 give 0.8.
            if (totalEffect < currentEffect) {
                currentValuePercentage = totalEffect / currentEffect;
                totalValuePercentage = totalEffect / (currentEffect + upgradeEffect + additionalUpgradeEffect);
            }

            // One decimal place is used when decimals are allowed and the current value is below
            // 10, or when forced. Otherwise the value is rounded to a whole number.
            bool showDecimals = currentEffect < 10 && displayDecimal || forceDecimal;

            // Positive gains get a leading "+". The staff-icon text is built only when
            // showStaffIcon is set, and otherwise null is passed.
            upgradeDataRows[indexBenefits].SetData(description, (currentEffect + (startAt100Percent ? 100 : 0)).ToString(showDecimals ? "0.0" : "0."), upgradeEffect > 0 ? "+" + upgradeEffect.ToString(forceDecimal ? "0.0" : "0.") : upgradeEffect.ToString(forceDecimal ? "0.0" : "0."), currentValuePercentage, totalValuePercentage, metric, colorString, showStaffIcon, showStaffIcon ? additionalUpgradeEffect > 0 ? "+" + additionalUpgradeEffect.ToString(additionalUpgradeEffect < 10 && displayDecimal || forceDecimal ? "0.0" : "0.") : additionalUpgradeEffect.ToString(additionalUpgradeEffect < 10 && displayDecimal || forceDecimal ? "0.0" : "0.") : null);
        }

        /// <summary>
        /// Rows get entries in order, together with the stored cyclist, which is null outside
        /// cyclist modes. A null or empty list hides the whole section. This method only ever hides
        /// the section; showing it is up to the caller.
        /// </summary>
        private void SetRequirements(List<UpgradeRequirementsData> requirementsList) {
            int index = 0;

            if (requirementsList != null) {
                for (int i = 0; i < requirementsDataRows.Count && i < requirementsList.Count; ++i) {
                    requirementsDataRows[i].SetData(requirementsList[i], cyclistData);
                    index++;
                }
            }

            if (index == 0) {
                requirementsParent.SetActive(false);
            }

            for (int i2 = index; i2 < requirementsDataRows.Count; ++i2) {
                requirementsDataRows[i2].Show(false);
            }
        }

        /// <summary>
        /// Claiming shows the claim button and hides the cost button, and not claiming does the
        /// opposite. Missing level data switches to placeholder text and hides all rows.
        /// </summary>
        private void SetCorrectPopupState(bool haveEnoughSoftCurrency, bool setUnitializedState, bool isForClaiming, bool isForMaxed) {
            SetProperColors(haveEnoughSoftCurrency, isForMaxed, isForClaiming);

            buttonToTrainWithCostParent.SetActive(!isForClaiming);
            buttonToClaimParent.SetActive(isForClaiming);

            // The claim label reads close when maxed, hire for staff, and complete-training for
            // every other subject.
            claimButtonLabel.text = LocalizationManager.Instance.GetLocalizedString(isForMaxed ? "ID_CLOSE" : staffData != null ? "ID_HIRE" : "ID_COMPLETE_TRAINING");


            if (setUnitializedState) {
                SetUnitializedState();
            }

            bool isTutorialAndIsShowingForStaffMan = Tutorial.TutorialController.Instance.CurrentTutorialData != null &&
                                    Tutorial.TutorialController.Instance.CurrentTutorialData.StaticData.TutorialType == TutorialType.STAFF &&
                                    Tutorial.TutorialController.Instance.CurrentTutorialData.CurrentStep <= 3 &&
                                     IsShowingForStaffManager();

            // The close button is hidden while claiming, during any mandatory tutorial, and in
            // staff tutorial steps 0–3 with the manager shown.
            closeButton.SetActive(!isForClaiming && !TutorialController.IsMandatoryTutorialInProgress() && !isTutorialAndIsShowingForStaffMan);
            bool mustUpgrade = TutorialController.IsMandatoryTutorialInProgress();
            if (buttonGlow != null) {
                for (int i = 0; i < buttonGlow.Count; i++) {
                    if (buttonGlow[i] != null) {
                        buttonGlow[i].SetActive(mustUpgrade);
                    }
                }
            }
        }

        /// <summary>
        /// Colours both the regular and the bike cost labels and button backgrounds. The cost turns
        /// red only when unaffordable outside claim or maxed views. The locked sprite follows
        /// UpgradePossibleRequirementsMet, which needs the subject already stored.
        /// </summary>
        private void SetProperColors(bool haveEnoughSoftCurrency, bool forMaxed, bool forClaiming) {


            TextMeshProUGUI bikeSoftLabelTmp = bikeSoftLabel;
            Color redColor = (haveEnoughSoftCurrency || forMaxed || forClaiming) ? Color.white : new Color(1.0f, .3f, .3f);



            softLabel.color = redColor;

            bikeSoftLabelTmp.color = redColor;


            Image backgroundImage = bikeButtonBackgroudImage;



            var bikeButtonBackgroudImageSprite = (UpgradePossibleRequirementsMet() || forMaxed || forClaiming) ? defaultButtonSprite : lockedButtonSprite;

            buttonBackgroudImage.sprite = bikeButtonBackgroudImageSprite;

            backgroundImage.sprite = bikeButtonBackgroudImageSprite;
        }

        /// <summary>
        /// Placeholder state for when the level or benefit data is null: a dash cost, a blank
        /// timer, and every row hidden.
        /// </summary>
        private void SetUnitializedState() {
            softLabel.text = "-";
            timerLabel.text = "--:--:--";

            for (int i = 0; i < upgradeDataRows.Count; ++i) {
                upgradeDataRows[i].Show(false);
            }

            for (int i2 = 0; i2 < requirementsDataRows.Count; ++i2) {
                requirementsDataRows[i2].Show(false);
            }
        }


        /// <summary>
        /// Used by the staff tutorial checks in Open, Close, the requirement check and
        /// SetCorrectPopupState.
        /// </summary>
        public bool IsShowingForStaffManager() {
            return staffData != null && staffData.StaticData.StaffType == StaffType.MANAGER;
        }


        /// <summary>
        /// Clears every subject and flag, so the first-match checks in
        /// UpgradePossibleRequirementsMet only see the new subject. It hides every card parent and
        /// the requirements, so each SetDataFor method turns on only what it uses.
        /// </summary>
        private void Reset() {
            forClaiming = false;
            weatherData = null;
            staffData = null;
            actionData = null;
            cyclistData = null;

            isForTraining = false;
            isForBike = false;
            isForMaxed = false;

            buttonParent.SetActive(true);

            bikeManagement.gameObject.SetActive(false);

            weatherCardParent.gameObject.SetActive(false);
            staffCardParent.gameObject.SetActive(false);
            actionCardParent.gameObject.SetActive(false);
            cyclistCardParent.gameObject.SetActive(false);

            requirementsParent.SetActive(false);
        }

        /// <summary>
        /// The part callback runs only after CheckConfirmButton has run confirmCallback and closed
        /// the popup. Its own callback argument is always null here.
        /// </summary>
        private void BikeUpgradeSelected(BikePartItem part) {
            if (CheckConfirmButton()) {
                if (upgradeSelectedCallback != null) {
                    upgradeSelectedCallback(cyclistData, part, null);
                }
            }
        }

        /// <summary>
        /// Getters handed to the part chooser so it always reads the currently stored cyclist.
        /// </summary>
        private BikeData GetSelectedCyclistBike() {
            if (cyclistData != null) {
                return cyclistData.BikeData;
            }
            return null;
        }

        /// <summary>
        /// Gives 0 when no cyclist is stored, unlike CyclistId, which gives -1.
        /// </summary>
        private int GetSelectedBikeCyclistId() {
            if (cyclistData != null) {
                return cyclistData.StaticData.CyclistId;
            }
            return 0;
        }
    }
}
