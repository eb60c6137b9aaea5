/*
 * Shows icons for the player's three selected booster slots and opens the booster widget when
 * tapped. It registers with BoostersManager on Awake, unregisters on destroy, and redraws all
 * three slots whenever boosters change.
 */
using System.Collections.Generic;
using TdF.Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF {
    public class BoosterSelectionWidgetButton : MonoBehaviour, BoosterListener {
        [SerializeField] List<Image> iconList;

        public List<Image> IconList { get => iconList; }

        void Awake() {
            BoostersManager.Instance.AddListener(this);
            Setup();
        }

        void OnDestroy() {
            if (BoostersManager.Instance != null) {
                BoostersManager.Instance.RemoveListener(this);
            }
        }

        public void Setup() {
            Refresh();
        }

        /// <summary>
        /// The slot index starts at 1 while iconList starts at 0, so slot 1 uses iconList[0] and
        /// iconList needs at least three entries. BoosterType.NONE hides that icon.
        /// </summary>
        void SetupBooster(BoosterType boosterType, int index) {
            if(boosterType == BoosterType.NONE) {
                iconList[index - 1].gameObject.SetActive(false);
            } else {
                iconList[index - 1].gameObject.SetActive(true);
                BoosterStaticData.LoadCorrectIcon(iconList[index - 1], boosterType);
            }
        }

        public void Refresh() {
            SetupBooster(PlayerProfile.Instance.GetSelectedBooster(1), 1);
            SetupBooster(PlayerProfile.Instance.GetSelectedBooster(2), 2);
            SetupBooster(PlayerProfile.Instance.GetSelectedBooster(3), 3);
        }

        public void ButtonTapped() {
            (ScreenManager.Instance as TDFScreenManager).BoostersWidget.OpenClicked();
        }

        public void OnBoosterChange() {
            Refresh();
        }
    }
}
