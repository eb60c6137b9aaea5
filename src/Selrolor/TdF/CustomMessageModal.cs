/*
 * Fills one custom message into a modal and grants its rewards on confirm. Setup looks up a shop
 * pack by packNameLockID, localizes the title and body, and lays the dialog out with or without a
 * rewards area. It configures the bottom and claim buttons, then hooks OnConfirmClick, which
 * grants rewards when claimable and calls the caller's callback. Pack contents are rolled once in
 * SetupRewards and stored, so PackOpenModal shows the same reward object that GiveResultRewards
 * later grants. With a claimable pack, the bottom button stays locked until the claim button has
 * opened PackOpenModal. GetPositionOfPack reports where the pack container is on screen.
 */
using System.Collections.Generic;
using TdF.Player;
using Selrolor.Playlive.Entities;
using TMPro;
using TdF.ResourcesManagement;
using TdF.ResourcesManagement.Loading;
using TdF.Localization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;

namespace Selrolor.TdF
{
    public class CustomMessageModal : AbstractModalController
    {
        private const int SOFT_CURRENCY_MULTIPLIER = 2;

        [SerializeField]
        private TextMeshProUGUI titleText;
        [SerializeField]
        private RectTransform bodyTextContainer;
        [SerializeField]
        private GameObject scrollRectContainer;
        [SerializeField]
        private Button openLinkButton;
        [SerializeField]
        private Button bottomButton;
        [SerializeField]
        private TextMeshProUGUI bottomButtonsText;
        [SerializeField]
        private Button claimButton;
        [SerializeField]
        private GameObject softCurrenctContainer;
        [SerializeField]
        private TextMeshProUGUI softCurrencyReward;
        [SerializeField]
        private GameObject hardCurrencyContainer;
        [SerializeField]
        private TextMeshProUGUI hardCurrencyReward;
        [SerializeField]
        private GameObject bikePartsContainer;
        [SerializeField]
        private Image bikePartsImage;
        [SerializeField]
        private TextMeshProUGUI bikepartsRewardCount;
        [SerializeField]
        private TextMeshProUGUI bikePartsLevel;
        [SerializeField]
        private GameObject staminaRefillContainer;
        [SerializeField]
        private GameObject packContainer;
        [SerializeField]
        private Image packImage;
        [SerializeField]
        private TextMeshProUGUI packName;
        [SerializeField]
        private Sprite claimableButtonSprite;
        [SerializeField]
        private Sprite notClaimableButtonSprite;

        private CustomMessageData providedData;
        private BikePartItemReward selectedBikePartItemReward;
        private global::TdF.ResourcesManagement.ShopPackItem providedPack;
        private ShopPackReward rewardToClaimFromPack;
        private RectTransform packContainerRectTransform;
        private PackOpenModalController _PackOpenModal = null;

        /// <summary>
        /// It starts as a no-op, so OnConfirmClick can call it even before any Setup.
        /// </summary>
        private Action OnMessageConfirmClick = () => { };
        /// <summary>
        /// Set true once the inventory grant succeeds, or when there is nothing to add to the
        /// inventory. CheckIfAllRewardsWereGiven reads it to decide whether to update the profile.
        /// </summary>
        private bool resultRewardExeptStamina;
        private bool possibleToClaim = true;

        public PackOpenModalController PackOpenModal
        {
            get
            {
                // The modal is fetched lazily, and the lookup is tried again on each access while
                // it is still null and ModalManager exists.
                if (_PackOpenModal == null && ModalManager.Instance != null)
                {
                    _PackOpenModal = ModalManager.Instance.GetModal<PackOpenModalController>("PackOpenModal");
                }

                return _PackOpenModal;
            }
        }

        public void Setup(CustomMessageData messageData, Action onMessageConfirmClickCallback, bool _possibleToClaim = true)
        {
            possibleToClaim = _possibleToClaim;

            providedData = messageData;
            // This is null when no shop pack's NameLocId matches the message's packNameLockID.
            providedPack = SetPack(providedData);
            OnMessageConfirmClick = onMessageConfirmClickCallback;
            titleText.text = LocalizationManager.Instance.GetLocalizedString(messageData.title);
            bodyTextMesh.text = LocalizationManager.Instance.GetLocalizedString(messageData.bodyText);

            // True when any reward field is set, not only a pack.
            if (RewardsInAPack())
            {
                if (providedData.bikeCount > 0)
                {
                    // The bike part is rolled here, before SetupRewards reads its sprite and
                    // level, so the part shown is the same one GiveResultRewards grants.
                    selectedBikePartItemReward = SetBikePartReward();
                }

                bottomButtonsText.text = LocalizationManager.Instance.GetLocalizedString(possibleToClaim ? "ID_CLAIM" : "ID_CLOSE");
                SetupRewards();
            }
            else
            {
                bottomButtonsText.text = LocalizationManager.Instance.GetLocalizedString("ID_CLOSE");
                SetupWithoutRewards();
            }

            // The pack path takes over the bottom button state set above. Without a pack, the
            // bottom button is always usable.
            if (providedPack != null)
            {
                SetupButtonsForHavingPack();
            }
            else
            {
                bottomButton.image.sprite = claimableButtonSprite;
                bottomButton.interactable = true;
            }

            // The link button is shown only when a link is set.
            openLinkButton.gameObject.SetActive(messageData.link != null);

            // OnConfirmClick removes this listener when it runs, so consecutive messages in a
            // chain do not stack handlers on the reused button.
            bottomButton.onClick.AddListener(OnConfirmClick);

        }

        private ShopPackItem SetPack(CustomMessageData providedData)
        {
            var packs = ItemDatabase.Instance.GetShopPacksList();
            return packs.Find(obj => obj.NameLocId == providedData.packNameLockID);
        }

        private bool RewardsInAPack()
        {
            if (providedData.softCurrency > 0 || providedData.hardCurrency > 0 || providedData.bikeCount > 0 || providedPack != null || providedData.staminaRefill)
            {
                return true;
            }

            return false;
        }

        private BikePartItemReward SetBikePartReward()
        {
            // Keeps only the first entry of the FRAME part reward list that BikeManager returns.
            List<BikePartItemReward> rewards = BikeManager.RandomizeBikePartRewards(providedData != null ? providedData.bikeCount : 1, 1, false, BikePartType.FRAME);
            return rewards[0];
        }

        private void SetupButtonsForHavingPack()
        {
            // When claimable, the bottom button is greyed and locked, and the claim button is live
            // until OpenModal unlocks the bottom button. When not claimable, the claim button is
            // greyed with no handler and the bottom button just confirms.
            bottomButton.interactable = !possibleToClaim;
            bottomButton.image.sprite = possibleToClaim ? notClaimableButtonSprite : claimableButtonSprite;
            claimButton.interactable = possibleToClaim;
            claimButton.image.sprite = possibleToClaim ? claimableButtonSprite : notClaimableButtonSprite;

            claimButton.gameObject.SetActive(true);
            // Clears any handler left from a previous message before the new one is added.
            claimButton.onClick.RemoveAllListeners();
            if(possibleToClaim)
            {
                claimButton.onClick.AddListener(() => OpenModal());
            }
        }

        private void SetupWithoutRewards()
        {
            scrollRectContainer.SetActive(false);

            // Without rewards, the body text spans 25–85% of the height. SetupRewards shrinks it
            // to 61–85% to make room for the rewards scroll area below.
            bodyTextContainer.anchorMin = new Vector2(0.1f, 0.25f);
            bodyTextContainer.anchorMax = new Vector2(0.9f, 0.85f);
        }

        private void SetupRewards()
        {
            scrollRectContainer.SetActive(true);

            bodyTextContainer.anchorMin = new Vector2(0.1f, 0.61f);
            bodyTextContainer.anchorMax = new Vector2(0.9f, 0.85f);

            if (providedData.softCurrency > 0)
            {
                softCurrenctContainer.SetActive(true);
                softCurrencyReward.text = providedData.softCurrency.ToString();
            }
            else
            {
                softCurrenctContainer.SetActive(false);
            }

            if (providedData.hardCurrency > 0)
            {
                hardCurrencyContainer.SetActive(true);
                hardCurrencyReward.text = providedData.hardCurrency.ToString();
            }
            else
            {
                hardCurrencyContainer.SetActive(false);
            }

            if (providedData.staminaRefill)
            {
                staminaRefillContainer.SetActive(true);
            }
            else
            {
                staminaRefillContainer.SetActive(false);
            }

            if (providedData.bikeCount > 0)
            {
                bikePartsContainer.SetActive(true);
                bikepartsRewardCount.text = providedData.bikeCount.ToString();
                SpriteLoader.LoadSprite(bikePartsImage, selectedBikePartItemReward.Item.BundleName, selectedBikePartItemReward.Item.ImageName);
                bikePartsLevel.text = selectedBikePartItemReward.Item.Level.ToString() + " lvl";
            }
            else
            {
                bikePartsContainer.SetActive(false);
            }

            if (providedPack != null)
            {
                packContainer.SetActive(true);
                // Pack contents are generated once here and kept in rewardToClaimFromPack. Both
                // PackOpenModal and GiveResultRewards use this object, so what is shown matches
                // what is granted.
                rewardToClaimFromPack = new ShopPackReward(providedPack.GenerateCyclistRewardedSlow(true), providedPack.GenerateBikePartsReward(), providedPack.GenerateSoftCurrencyReward(), SOFT_CURRENCY_MULTIPLIER);
                SpriteLoader.LoadSprite(packImage, "iap-packs-gfx", providedPack.PackImageName, false, true);
                packName.text = LocalizationManager.Instance.GetLocalizedString(providedPack.NameLocId);
            }
            else
            {
                packContainer.SetActive(false);
            }
        }

        private void OnConfirmClick()
        {
            // Rewards are granted only when claiming is allowed. The listener is removed before
            // the callback, because the callback may run Setup for the next message, which adds it
            // again.
            if (possibleToClaim)
            {
                GiveResultRewards();
            }
            bottomButton.onClick.RemoveListener(OnConfirmClick);
            OnMessageConfirmClick();
        }

        public void OnOpenLinkButtonClick()
        {
            if (providedData != null && providedData.link != null)
            {
                Application.OpenURL(providedData.link);
            }

            // Opening the link also counts as a confirm, so it grants rewards and advances the
            // message chain.
            OnConfirmClick();
        }

        private void CloseModal()
        {
            bottomButton.onClick.RemoveAllListeners();
            Close();
        }

        private void GiveResultRewards()
        {
            // Collects every inventory reward under item keys such as C_SOFT and C_HARD, so that
            // one AddItems call grants them all.
            ItemsCollection grantedRewards = new ItemsCollection();
            if (providedData.softCurrency > 0)
            {
                grantedRewards.Add("C_SOFT", (uint)providedData.softCurrency);
            }

            if (providedData.bikeCount > 0)
            {
                var bikeRewards = new List<BikePartItemReward>();
                bikeRewards.Add(selectedBikePartItemReward);
                grantedRewards = BikeManager.ParseBikeRewardsToItemsCollection(bikeRewards, grantedRewards);
            }

            if (providedData.hardCurrency > 0)
            {
                grantedRewards.Add("C_HARD", (uint)providedData.hardCurrency);
            }

            ItemsCollection packRewards = null;
            if (providedPack != null)
            {
                packRewards = rewardToClaimFromPack.GenerateItemCollection();
            }

            // Pack items are merged by key and summed into existing entries. For example, 100
            // C_SOFT from the message plus 50 from the pack gives 150.
            if (packRewards != null)
            {
                foreach (var item in packRewards)
                {
                    if (grantedRewards.ContainsKey(item.Key))
                    {
                        grantedRewards[item.Key] = grantedRewards[item.Key] += item.Value;
                    }
                    else
                    {
                        grantedRewards.Add(item.Key, item.Value);
                    }
                }
            }

            if (grantedRewards != null && grantedRewards.Count > 0)
            {
                resultRewardExeptStamina = false;

                if (grantedRewards != null && grantedRewards.Count > 0)
                {
                    foreach (var itemBonus in grantedRewards)
                    {
                        // One analytics source event is sent per item, with underscores stripped
                        // from the key, for example C_SOFT becomes CSOFT.
                        GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, itemBonus.Key.Replace("_", string.Empty),
                            itemBonus.Value, "Reward", "CustomMessage");
                    }
                }

                // The grant is asynchronous. On success, the profile update and UI refresh follow.
                // A failure or an exception is only logged, and the flag stays false.
                PlayerInventory.Instance.AddItems(grantedRewards,
                    success =>
                    {
                        if (success)
                        {
                            resultRewardExeptStamina = true;

                            CheckIfAllRewardsWereGiven();
                        }
                        else
                        {
                            Debug.LogError("CustomManagerModal::GiveRewards: giving rewards unknown error!");
                        }
                    },
                    ex =>
                    {
                        Debug.LogError("CustomManagerModal::GiveRewards - giving rewards error: " + ex);
                    });
            }
            else
            {
                CheckIfAllRewardsWereGiven();
                resultRewardExeptStamina = true;
            }

            // The stamina refill is applied directly, apart from the inventory call and whatever
            // its result is.
            if (providedData.staminaRefill)
            {
                PlayerProfile.Instance.PlayerStateData.RefillTourTickets();
            }
        }

        private void CheckIfAllRewardsWereGiven()
        {
            if (resultRewardExeptStamina)
            {
                // The profile is updated only after the inventory grant succeeded. The UI refresh
                // below runs on every call.
                PlayerProfile.Instance.UpdateProfile(
                    () =>
                    {
                    },
                    null);
            }

            (ScreenManager.Instance as TDFScreenManager).refreshUI();
        }

        private void OpenModal()
        {
            // Shows the pack contents that were rolled in SetupRewards.
            PackOpenModal.setData(providedPack.NameLocId, providedPack.RarityId, rewardToClaimFromPack);
            PackOpenModal.Open();

            // The claim is one-shot. The claim button loses its handler and greys out, and the
            // bottom button is unlocked so the message can be confirmed and rewards granted.
            claimButton.onClick.RemoveAllListeners();
            claimButton.image.sprite = notClaimableButtonSprite;
            bottomButton.interactable = true;
            bottomButton.image.sprite = claimableButtonSprite;
        }

        /// <summary>
        /// Returns the pack container's centre as the average of its four world corners. Its width
        /// is returned as a fraction of Screen.width, for example x values from 100 to 300 on a
        /// 1000-wide screen give 0.2.
        /// </summary>
        public Vector3 GetPositionOfPack(out float widthOfRectangle)
        {
            Vector3[] corners = new Vector3[4];
            if (packContainerRectTransform == null)
            {
                packContainerRectTransform = packContainer.GetComponent<RectTransform>();
            }

            packContainerRectTransform.GetWorldCorners(corners);

            Vector3 returnVector = Vector3.zero;

            float maxX = float.MinValue;
            float minX = float.MaxValue;

            for (int i = 0; i < corners.Length; i++)
            {
                returnVector += corners[i];

                if (corners[i].x < minX)
                {
                    minX = corners[i].x;
                }

                if (corners[i].x > maxX)
                {
                    maxX = corners[i].x;
                }
            }

            widthOfRectangle = (maxX - minX) / Screen.width;

            return returnVector / corners.Length;
        }
    }
}
