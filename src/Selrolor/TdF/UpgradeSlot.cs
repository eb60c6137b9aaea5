/*
 * Draws one numbered upgrade slot and lets the player act on it. A slot is locked while its number
 * exceeds the player's unlocked slot count. It is busy while it holds one of five kinds of timed
 * upgrade: bike, training, action, staff or weather. Otherwise it is free. Setup stores the static
 * data and callbacks and must come before Refresh, which stores the held upgrade, draws the title
 * and icon and picks the state panel; Update then redraws the countdown, speed-up price and claim
 * button once a second. Where more than one kind is held, bike is used first, then training,
 * action, staff and weather, the same order in every method.
 */
using System;
using TMPro;
using TdF.Localization;
using UnityEngine;
using UnityEngine.UI;
using Selrolor.TdF;
using TdF.Player;
using TdF.ResourcesManagement;
using TdF.ResourcesManagement.Loading;

namespace Selrolor.TdF
{
    public class UpgradeSlot : MonoBehaviour
    {
        [SerializeField]
        TextMeshProUGUI titleLabel;
        [SerializeField]
        GameObject iconParent;
        [SerializeField]
        Image icon;
        [SerializeField]
        Sprite defaultIcon;

        [SerializeField]
        GameObject freeInfoParent;
        [SerializeField]
        GameObject busyInfoParent;
        [SerializeField]
        GameObject toUnlockInfoParent;
        [SerializeField]
        GameObject lockedInfoParent;
        [SerializeField]
        GameObject claimButtonParent;
        [SerializeField]
        GameObject speedUpButtonParent;
        [SerializeField]
        TextMeshProUGUI speedUpCostLabel;
        [SerializeField]
        Image speedUpCostIcon;
        [SerializeField]
        TextMeshProUGUI freeCostLabel;

        [SerializeField]
        TextMeshProUGUI timerLabel;

        [SerializeField]
        CanvasGroup canvasGroup;

        [SerializeField]
        GameObject notificationGlow;

        [SerializeField]
        Sprite staffManagerIcon;
        [SerializeField]
        Sprite staffMechanicIcon;
        [SerializeField]
        Sprite staffDoctorIcon;
        [SerializeField]
        Sprite staffCoachIcon;

        [SerializeField]
        Sprite weatherSunIcon;
        [SerializeField]
        Sprite weatherFogIcon;
        [SerializeField]
        Sprite weatherRainIcon;
        [SerializeField]
        Sprite weatherSnowIcon;

        [SerializeField]
        GameObject ReducerParent;
        [SerializeField]
        TextMeshProUGUI ReducerLabel;
        /// <summary>
        /// Read by CanBeBought, GetIndex and Refresh, so Setup has to set it before any of them
        /// run.
        /// </summary>
        UpgradeSlotStaticData slotStaticData;
        /// <summary>
        /// Upgrade data the slot holds; any non-null one makes the slot busy, and Refresh clears
        /// all of them for a locked slot.
        /// </summary>
        BikeUpgradeData currentBikeUpgradeData;
        TrainingState currentTrainingData;
        ActionLevelingData currentActionUpgradeData;
        StaffLevelingData currentStaffUpgradeData;
        WeatherLevelingData currentWeatherUpgradeData;
        Action refreshScreenMethod;
        Action<UpgradeSlot> slotSelectedCallback;
        /// <summary>
        /// Seconds until the next redraw in Update; it starts at zero, so the first redraw happens
        /// on the first busy frame.
        /// </summary>
        float updateTimer;

        public void Setup(Action<UpgradeSlot> _slotSelectedCallback, Action _refreshScreenMethod, UpgradeSlotStaticData staticData)
        {
            slotSelectedCallback = _slotSelectedCallback;
            refreshScreenMethod = _refreshScreenMethod;
            slotStaticData = staticData;
        }

        void OnEnable()
        {
            if (notificationGlow != null)
            {
                // The glow marks a finished upgrade waiting to be claimed: something is held and
                // its remaining time is zero or less. Setting it on enable makes it right before
                // Update's first one-second tick.
                notificationGlow.SetActive(IsSomethingUpgrading() && !(GetReminingUpgradeTimeInSeconds() > 0));
            }
        }

        void Update()
        {
            if (IsSomethingUpgrading())
            {
                updateTimer = updateTimer - Time.deltaTime;
                // Throttles the label and button redraw to once per second instead of every frame.
                if (updateTimer <= 0.0f)
                {
                    updateTimer = 1.0f;
                    int reminingTimeInSeconds = GetReminingUpgradeTimeInSeconds();
                    if (reminingTimeInSeconds > 0)
                    {
                        int speedUpPrice = GetUpgradeSpeedUpCost();
                        timerLabel.text = Helpers.GetTimeLeftString(Helpers.TimeSpanFromSeconds(reminingTimeInSeconds));
                        speedUpCostLabel.text = speedUpPrice.ToString();
                        // A price of zero or less hides the price and its currency icon and shows
                        // the free label instead; for example, a price of 0 shows only the free
                        // label.
                        speedUpCostLabel.gameObject.SetActive(speedUpPrice > 0);
                        speedUpCostIcon.gameObject.SetActive(speedUpPrice > 0);
                        freeCostLabel.gameObject.SetActive(speedUpPrice <= 0);
                        claimButtonParent.SetActive(false);
                        speedUpButtonParent.SetActive(true);
                    }
                    else
                    {
                        // With no time left the speed-up button is swapped for the claim button.
                        timerLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_UPGRADE_DONE");
                        claimButtonParent.SetActive(true);
                        speedUpButtonParent.SetActive(false);
                    }

                    if (notificationGlow != null)
                    {
                        notificationGlow.SetActive(IsSomethingUpgrading() && !(GetReminingUpgradeTimeInSeconds() > 0));
                    }
                }
            }
            else
            {
                if (notificationGlow != null)
                {
                    notificationGlow.SetActive(false);
                }
            }
        }

        public void SlotTapped()
        {
            // The same bike-first order picks the flow that is tried; an empty slot, including a
            // locked one whose data Refresh cleared, goes to the selection callback instead.
            if (currentBikeUpgradeData != null)
            {
                TeamManagmentScreen.TryToUpgradeBike(currentBikeUpgradeData, null);
            }
            else if (currentTrainingData != null)
            {
                TeamManagmentScreen.TryToTrainCyclist(currentTrainingData, null);
            }
            else if (currentActionUpgradeData != null)
            {
                TeamManagmentScreen.TryToUpgradeAction(currentActionUpgradeData);
            }
            else if (currentStaffUpgradeData != null)
            {
                TeamManagmentScreen.TryToUpgradeStaff(currentStaffUpgradeData);
            }
            else if (currentWeatherUpgradeData != null)
            {
                TeamManagmentScreen.TryToUpgradeWeather(currentWeatherUpgradeData);
            }
            else
            {
                if (slotSelectedCallback != null)
                {
                    slotSelectedCallback(this);
                }
            }
        }

        Sprite GetStaffIcon(StaffType staff)
        {
            switch (staff)
            {
                case StaffType.MANAGER:
                    return staffManagerIcon;
                case StaffType.MECHANIC:
                    return staffMechanicIcon;
                case StaffType.DOCTOR:
                    return staffDoctorIcon;
                case StaffType.COACH:
                    return staffCoachIcon;
                default:
                    // Any other type gives a null sprite, which leaves the icon empty.
                    return null;
            }
        }

        Sprite GetWeatherIcon(WeatherType type)
        {
            switch (type)
            {
                case WeatherType.SUN:
                    return weatherSunIcon;
                case WeatherType.FOG:
                    return weatherFogIcon;
                case WeatherType.RAIN:
                    return weatherRainIcon;
                case WeatherType.SNOW:
                    return weatherSnowIcon;
                default:
                    return null;
            }
        }

        public bool CanBeBought()
        {
            int amountOfSlots = PlayerInventory.Instance.GetAmountOfUnlockedUpgradeSlots();
            // Only the next slot in order can be bought: with 3 slots unlocked, slot 4 gives true
            // while slots 3 and 5 give false.
            return slotStaticData.Number == amountOfSlots + 1;
        }

        public int GetIndex()
        {
            // Slot numbers start at 1, so slot 1 maps to index 0.
            return slotStaticData.Number - 1;
        }

        /// <summary>
        /// Draws the slot again with the upgrade it holds; a bike upgrade already granted (its part
        /// cleared by the claim) no longer holds the slot.
        /// </summary>
        public void Refresh()
        {
            Refresh(currentBikeUpgradeData != null && currentBikeUpgradeData.PartToBeGranted != null ? currentBikeUpgradeData : null, currentTrainingData, currentActionUpgradeData, currentStaffUpgradeData, currentWeatherUpgradeData);
        }

        public void Refresh(BikeUpgradeData _currentBikeUpgradeData, TrainingState _currentTrainingData, ActionLevelingData _currentActionUpgradeData, StaffLevelingData _currentStaffUpgradeData, WeatherLevelingData _currentWeatherUpgradeData)
        {
            currentBikeUpgradeData = _currentBikeUpgradeData;
            currentTrainingData = _currentTrainingData;
            currentActionUpgradeData = _currentActionUpgradeData;
            currentStaffUpgradeData = _currentStaffUpgradeData;
            currentWeatherUpgradeData = _currentWeatherUpgradeData;
            int unlockedUpgradeSlots = PlayerInventory.Instance.GetAmountOfUnlockedUpgradeSlots();
            // Slots numbered at or below the unlocked count are open; with 2 unlocked, slot 3 is
            // locked.
            bool slotLocked = slotStaticData.Number > unlockedUpgradeSlots;
            // Locked slots that cannot be bought yet are dimmed to 80% opacity, while the next
            // buyable slot stays fully opaque.
            canvasGroup.alpha = (slotLocked && !CanBeBought())? 0.8f : 1.0f;
            iconParent.SetActive(!slotLocked);
            // Clearing the data makes a locked slot draw as an empty slot, report nothing
            // upgrading and skip the countdown in Update.
            if (slotLocked) {
                currentBikeUpgradeData = null;
                currentTrainingData = null;
                currentActionUpgradeData = null;
                currentStaffUpgradeData = null;
                currentWeatherUpgradeData = null;
            }

            // Reset on each refresh because only the weather branch enlarges the icon; without it
            // the 2.15 scale would carry over to other kinds.
            icon.transform.localScale = Vector3.one;
            if (currentBikeUpgradeData != null)
            {                
                var cyclist = GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == currentBikeUpgradeData.GetCyclistId());
                titleLabel.text = (cyclist != null ? cyclist.Name + " - " : string.Empty) + LocalizationManager.Instance.GetLocalizedString("ID_BIKE");

                // The icon shows the part the upgrade grants, loaded from that item's bundle and
                // image name.
                var upgradedPart = ItemDatabase.Instance.GetItem(currentBikeUpgradeData.PartToBeGranted) as BikePartItem;
                SpriteLoader.LoadSprite(icon, upgradedPart.BundleName, upgradedPart.ImageName);
                icon.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            }
            else if (currentTrainingData != null)
            {
                var cyclist = GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == currentTrainingData.CyclistId);
                titleLabel.text = (cyclist != null ? cyclist.Name + " - " : string.Empty) + LocalizationManager.Instance.GetLocalizedString("ID_TRAINING");

                // The portrait is loaded only when the cyclist is known, as for the title.
                if (cyclist != null)
                {
                    SpriteLoader.LoadSprite(icon, "portraits-gfx", cyclist.Portrait);
                }
                else
                {
                    icon.sprite = defaultIcon;
                }
                // Portrait, action and staff icons pivot at their bottom centre, while bike,
                // weather and empty-slot icons pivot at their centre.
                icon.rectTransform.pivot = new Vector2(0.5f, 0.0f);
            }
            else if (currentActionUpgradeData != null)
            {
                titleLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_MY_ACTIONS") + ": " + CyclistStateHandler.GetActionName(currentActionUpgradeData.StaticData.ActionType, false);
                CyclistStateHandler.LoadCorrectIcon(icon, currentActionUpgradeData.StaticData.ActionType);
                icon.rectTransform.pivot = new Vector2(0.5f, 0.0f);
            }
            else if (currentStaffUpgradeData != null)
            {
                titleLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_MY_STAFF") + ": " + Selrolor.TdF.ServiceLocator.Instance.Staff.GetStaffName(currentStaffUpgradeData.StaticData.StaffType);
                icon.sprite = GetStaffIcon(currentStaffUpgradeData.StaticData.StaffType);
                icon.rectTransform.pivot = new Vector2(0.5f, 0.0f);
            }
            else if (currentWeatherUpgradeData != null)
            {
                titleLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_WEATHER_TAB_NAME") + ": " + Selrolor.TdF.ServiceLocator.Instance.Weather.GetWeatherName(currentWeatherUpgradeData.StaticData.WeatherType);
                icon.sprite = GetWeatherIcon(currentWeatherUpgradeData.StaticData.WeatherType);
                icon.rectTransform.pivot = new Vector2(0.5f, 0.5f);
                icon.transform.localScale = new Vector3(2.15f, 2.15f, 2.15f);
            }
            else
            {
                // The localized text's "{1}" placeholder is replaced by the slot number; slot 2
                // puts "2" in its place.
                titleLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_UPGRADE_SLOT").Replace("{1}", slotStaticData.Number.ToString());
                icon.sprite = defaultIcon;
                icon.rectTransform.pivot = new Vector2(0.5f, 0.5f);
                // An empty slot hides the icon even when it is unlocked, overriding the earlier
                // SetActive.
                iconParent.SetActive(false);
            }

            // Locked takes precedence over busy; a locked slot shows the unlock panel when it is
            // the next buyable one and the locked panel otherwise.
            if (!slotLocked)
            {
                if (IsSomethingUpgrading())
                {
                    SetBusyState();
                }
                else
                {
                    SetFreeState();
                }
            }
            else
            {
                SetLockedState(CanBeBought());
            }
        }

        public void OnWatchRewardedVideo()
        {
        }

        void OnRewardedVideoWatched()
        {
        }

        void SetFreeState()
        {
            freeInfoParent.SetActive(true);
            busyInfoParent.SetActive(false);
            toUnlockInfoParent.SetActive(false);
            lockedInfoParent.SetActive(false);
        }

        void SetBusyState()
        {
            freeInfoParent.SetActive(false);
            busyInfoParent.SetActive(true);
            toUnlockInfoParent.SetActive(false);
            lockedInfoParent.SetActive(false);
        }

        /// <summary>
        /// Exactly one of the unlock and locked panels is shown, chosen by whether the slot can be
        /// bought now.
        /// </summary>
        void SetLockedState(bool showUnlockButton)
        {
            freeInfoParent.SetActive(false);
            busyInfoParent.SetActive(false);
            toUnlockInfoParent.SetActive(showUnlockButton);
            lockedInfoParent.SetActive(!showUnlockButton);
        }

        public bool IsSomethingUpgrading()
        {
            return (currentBikeUpgradeData != null) || (currentTrainingData != null) || (currentActionUpgradeData != null)
                || (currentStaffUpgradeData != null) || (currentWeatherUpgradeData != null);
        }

        /// <summary>
        /// Gives 0 when nothing is held, which Update and OnEnable read as a finished upgrade only
        /// when IsSomethingUpgrading is also true.
        /// </summary>
        public int GetReminingUpgradeTimeInSeconds()
        {
            if (currentBikeUpgradeData != null)
            {
                return currentBikeUpgradeData.RemainingTimeInSeconds;
            }
            else if (currentTrainingData != null)
            {
                return currentTrainingData.RemainingTimeInSeconds;
            }
            else if (currentActionUpgradeData != null)
            {
                return currentActionUpgradeData.RemainingTimeInSeconds;
            }
            else if (currentStaffUpgradeData != null)
            {
                return currentStaffUpgradeData.RemainingTimeInSeconds;
            }
            else if (currentWeatherUpgradeData != null)
            {
                return currentWeatherUpgradeData.RemainingTimeInSeconds;
            }
            return 0;
        }

        /// <summary>
        /// Bike and training upgrades supply a stored price, while the other kinds compute it
        /// through GetSpeedUpCost; 0 when nothing is held.
        /// </summary>
        public int GetUpgradeSpeedUpCost()
        {
            if (currentBikeUpgradeData != null)
            {
                return currentBikeUpgradeData.SpeedUpPrice;
            }
            else if (currentTrainingData != null)
            {
                return currentTrainingData.CurrentSpeedUpPrice;
            }
            else if (currentActionUpgradeData != null)
            {
                return currentActionUpgradeData.GetSpeedUpCost();
            }
            else if (currentStaffUpgradeData != null)
            {
                return currentStaffUpgradeData.GetSpeedUpCost();
            }
            else if (currentWeatherUpgradeData != null)
            {
                return currentWeatherUpgradeData.GetSpeedUpCost();
            }
            return 0;
        }
    }
}
