/*
 * Builds the booster catalogue as cards spread over three containers and lets the player drag
 * icons onto, off or between the selected booster slots. Build runs once on the first Update: it
 * creates a draggable card per active booster, makes each selected-slot icon draggable too, and
 * spaces the layout for the screen shape. Every drag end goes to OnBossterEndDrag, which finds the
 * nearest slot under the pointer and updates the selection through BoostersManager and
 * PlayerProfile. The controller is registered with BoostersManager from Awake to OnDestroy and
 * refreshes its cards on each booster change.
 */
using System;
using System.Collections.Generic;
using TdF.Player;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Selrolor.FenvaLin;

namespace Selrolor.TdF
{
    public class BoostersController : MonoBehaviour, BoosterListener
    {
        /// <summary>
        /// Multiplier on a slot's half-diagonal that sets how far from its centre a drop still
        /// counts.
        /// </summary>
        private const float DRAG_AREA_THRESHOLD = 1.5f;

        [SerializeField]
        private GameObject boosterCardPrefab;
        [SerializeField]
        private VerticalLayoutGroup layout;
        [SerializeField]
        private Transform cardsParentTop;
        [SerializeField]
        private Transform cardsParentMiddle;
        [SerializeField]
        private Transform cardsParentBottom;
        [SerializeField]
        private BoosterSelectionWidgetButton selectedBoosters;

        private List<BoosterCardView> cardList;
        private bool firstEntry = true;

        private void Awake()
        {
            firstEntry = true;
            BoostersManager.Instance.AddListener(this);
        }

        private void Update()
        {
            if (firstEntry)
            {
                firstEntry = false;
                Build();
            }
        }

        private void OnDestroy()
        {
            if (BoostersManager.Instance != null)
            {
                // Skipped when the manager no longer exists during teardown.
                BoostersManager.Instance.RemoveListener(this);
            }
        }

        public void Refresh()
        {
            UpdateCards();
        }

        private void Build()
        {
            if (cardList == null || cardList.Count <= 0)
            {
                List<BoosterStaticData> boosterDataList = GameDataManager.Instance.BoostersDataList;
                cardList = new List<BoosterCardView>();

                for (int i = 0; i < boosterDataList.Count; i++)
                {
                    // Inactive boosters get no card but still use up an index.
                    if (!boosterDataList[i].Active) continue;

                    Transform parent = cardsParentTop;
                    // The container follows the index in the full list: 0-2 top, 3-5 middle, 6 and
                    // above bottom.
                    if (i > 5)
                    {
                        parent = cardsParentBottom;
                    }
                    else if (i > 2)
                    {
                        parent = cardsParentMiddle;
                    }

                    BoosterCardView card = Instantiate(boosterCardPrefab, parent).GetComponent<BoosterCardView>();
                    card.BuildCard(boosterDataList[i]);
                    cardList.Add(card);

                    if (selectedBoosters != null && boosterDataList[i].Active)
                    {
                        ImageDrag drag = ImageDrag.Provide(card.Icon);
                        drag.enabled = true;

                        // A catalogue card's drag reports its own booster type, with
                        // selectedBooster false.
                        drag.EndDrag += e => OnBossterEndDrag(card.Data.BoosterType, false, e);
                    }
                }

                if (selectedBoosters != null)
                {
                    for (int i = 0; i < selectedBoosters.IconList.Count; i++)
                    {
                        // Slots are 1-based. The per-iteration copy gives each handler its own
                        // slot number, and the slot's booster is looked up only when the drag
                        // ends.
                        int slotIndex = i + 1;
                        ImageDrag drag = ImageDrag.Provide(selectedBoosters.IconList[i]);
                        drag.enabled = true;

                        drag.EndDrag += e => OnBossterEndDrag(PlayerProfile.Instance.GetSelectedBooster(slotIndex), true, e);
                    }
                }

                if (layout != null)
                {
                    float widthFactor = Screen.width / (float)Screen.height;
                    // Example: an aspect of 1.78 gives (2.16 - 1.78) / 0.83 ≈ 0.458 and a step of
                    // floor(50 + 41.2) = 91; 2.16 gives 50 and 1.33 gives 140.
                    var compensation = (2.16f - widthFactor) / 0.83f; //NOTE: In this formula the 2.16 is the widthFactor for the shortest one, and the step is calulated similarly ( 2.16 - 1.33)
                    var step = Mathf.FloorToInt(50f + 90f * compensation);
                    layout.spacing = step;
                    layout.padding = new RectOffset(0, 0, step, step);
                }
            }
        }

        public void UpdateCards()
        {
            if (cardList != null)
            {
                for (int i = 0; i < cardList.Count; i++)
                {
                    cardList[i].Refresh();
                }
            }
        }

        public void OnBoosterChange()
        {
            Refresh();
        }

        /// <summary>
        /// Returns the 1-based slot whose centre is closest to the pointer among those within 1.5
        /// times their half-diagonal, or null if there is none; e.g. a 100×100 slot accepts drops
        /// up to about 106 units from its centre.
        /// </summary>
        private int? GetClosesSelectedBossterSlotIndex(PointerEventData data)
        {
            int? result = null;
            float minDistance = float.MaxValue;

            for (int i = 0; i < selectedBoosters.IconList.Count; i++)
            {
                Vector2 position;
                RectTransform selectedBoosterRt = selectedBoosters.IconList[i].rectTransform;
                // Slots for which the screen point cannot be mapped into their rectangle are
                // skipped.
                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(selectedBoosterRt, data.position, data.pressEventCamera, out position))
                {
                    float distance = Vector2.Distance(selectedBoosterRt.rect.center, position);
                    if (distance <= (selectedBoosterRt.rect.size.magnitude / 2) * DRAG_AREA_THRESHOLD && distance < minDistance)
                    {
                        result = i + 1;
                        minDistance = distance;
                    }
                }
            }

            return result;
        }

        private void OnBossterEndDrag(BoosterType boosterType, bool selectedBooster, PointerEventData eventData)
        {
            // Drags that carry NONE change nothing.
            if (boosterType == BoosterType.NONE)
            {
                return;
            }

            int? slotIndex = GetClosesSelectedBossterSlotIndex(eventData);
            if (slotIndex != null)
            {
                BoosterType target = PlayerProfile.Instance.GetSelectedBooster((int)slotIndex);
                // Dropping onto a slot that already holds this booster changes nothing; otherwise
                // the booster is unselected, placed in the target slot, and listeners are
                // notified.
                if (boosterType != target)
                {
                    BoostersManager.Instance.UnsellectBooster(boosterType);
                    PlayerProfile.Instance.SetSelectedBooster((int)slotIndex, boosterType);
                    BoostersManager.Instance.OnBoosterChanged();
                }
            }
            else if (selectedBooster)
            {
                // A selected-slot icon dropped away from every slot removes that booster from the
                // selection; a catalogue card dropped there does nothing.
                BoostersManager.Instance.UnsellectBooster(boosterType);
                BoostersManager.Instance.OnBoosterChanged();
            }
        }
    }
}
