/*
 * This Unity component drives a bike-upgrade panel from callbacks that Reset supplies and replaces
 * on every call. Reset must run first, because the button handlers are only attached there. A tab
 * tap goes through SelectPartType, which records the type, enables the upgrade button when
 * NextPart finds a part, and notifies partTypeChanged. An upgrade tap checks the selection and
 * requirementsMet again before handing the part to partSelected. NextPart reads the bike through
 * getBike and the level limits from the GameDataManager singleton.
 */
using System;
using System.Collections.Generic;
using TdF.ResourcesManagement;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF {
    /// <summary>
    /// Part choice of a bike upgrade: one tab per part type (in BikePartType order). Choosing a
    /// type reports it; the upgrade button hands on the bike's current part of that type (its users
    /// step to the next level themselves) when the requirements are met, and none at the maximum
    /// level.
    /// </summary>
    public class BikeManagementController : MonoBehaviour {
        /// <summary>
        /// Button i selects the part type whose enum value is i, so this list must be ordered like
        /// BikePartType.
        /// </summary>
        [SerializeField] private List<Button> partTypeButtons = new List<Button>();
        [SerializeField] private Button upgradeButton;

        private Action<BikePartItem> partSelected;
        private Func<BikeData> getBike;
        private Func<int> getCyclistId;
        private Action<BikePartType, bool> partTypeChanged;
        private Func<bool> requirementsMet;
        private Action close;

        public BikePartType? SelectedPartType { get; private set; }

        /// <summary>
        /// Starts with no part chosen.
        /// </summary>
        public void Reset(Action<BikePartItem> _partSelected, Func<BikeData> _getBike, Func<int> _getCyclistId, Action<BikePartType, bool> _partTypeChanged, Func<bool> _requirementsMet, Action _close) {
            partSelected = _partSelected;
            getBike = _getBike;
            getCyclistId = _getCyclistId;
            partTypeChanged = _partTypeChanged;
            requirementsMet = _requirementsMet;
            close = _close;
            SelectedPartType = null;

            for (int i = 0; i < partTypeButtons.Count; i++) {
                // The value is copied into a loop-local so each lambda captures its own type
                // instead of the shared loop counter.
                BikePartType type = (BikePartType)i;
                // Listeners are removed first so that repeated Reset calls do not stack handlers
                // on one button.
                partTypeButtons[i].onClick.RemoveAllListeners();
                partTypeButtons[i].onClick.AddListener(() => SelectPartType(type));
            }
            if (upgradeButton != null) {
                upgradeButton.onClick.RemoveAllListeners();
                upgradeButton.onClick.AddListener(UpgradeTapped);
                upgradeButton.interactable = false;
            }
        }

        public void SelectPartType(BikePartType type) {
            SelectedPartType = type;
            if (upgradeButton != null) {
                // Only the level limit decides the enabled state here; requirementsMet is checked
                // on tap, not here.
                upgradeButton.interactable = NextPart(type) != null;
            }
            if (partTypeChanged != null) {
                // This method always reports false as the second argument.
                partTypeChanged(type, false);
            }
        }

        public void UpgradeTapped() {
            // The button can be enabled while the requirements are unmet, so they are checked
            // again on each tap.
            if (SelectedPartType == null || requirementsMet == null || !requirementsMet()) {
                return;
            }
            BikePartItem part = NextPart(SelectedPartType.Value);
            if (part != null && partSelected != null) {
                partSelected(part);
            }
        }

        public void CloseTapped() {
            if (close != null) {
                close();
            }
        }

        private BikePartItem NextPart(BikePartType type) {
            BikeData bike = getBike != null ? getBike() : null;
            // With no getBike callback or no bike, there is no part, and the upgrade button stays
            // disabled.
            if (bike == null) {
                return null;
            }
            BikeStaticData bikeStaticData = Singleton<GameDataManager>.Instance.BikeStaticData;
            // For example, level 2 with a maximum of 5 returns GetPart(type, 2), while level 5
            // returns null.
            int level = bike.GetCurrentLevel(type);
            return level < bikeStaticData.GetMaximumLevel(type) ? bikeStaticData.GetPart(type, level) : null;
        }
    }
}
