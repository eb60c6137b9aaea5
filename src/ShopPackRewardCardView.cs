/*
 * Drives one face-down reward card revealed from an opened pack. Init sets it up for a soft
 * currency, cyclist or bike part reward, OnCardClick starts a flip, and Update runs both an idle
 * pulse and the flip. Halfway through the flip, Update calls UnlockContent, which shows the
 * matching content and picks the final cyclist card size that the rest of the flip scales toward.
 * Init clears the pressed state, so one view can be reused for several rewards.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System;


public class ShopPackRewardCardView : MonoBehaviour
{
    public enum RewardCardViewType
    {
        SoftCurrency = 0,
        Cyclist = 1,
        BikeParts = 2
    }

    /// <summary>
    /// Amplitude of the idle pulse, which keeps the scale between 0.988 and 1.012.
    /// </summary>
    const float FLOATING_MODIFIER = 0.012f;
    /// <summary>
    /// Length in seconds of the whole flip; each half lasts 0.3 seconds.
    /// </summary>
    const float REVEAL_ANIMATION = 0.6f;

    static readonly Vector3 CYCLIST_PARENT_HIDDEN_SIZE = new Vector3(1.43f, 1.415f, 1.415f);
    static readonly Vector3 CYCLIST_PARENT_SHOWN_SIZE = new Vector3(1.63f, 1.615f, 1.615f);

    private ShopPackReward packReward;
    private Action clickCallback;

    public GameObject GameObject;
    public Transform Transform;

    public Button CardButton;
    public Image LeftBgPart;
    public Image RightBgPart;
    public Transform Outline;

    public GameObject CardGlow;
    public GameObject TapToRevealLabel;

    [Header("BikeParts")]
    public GameObject BikePartsParent;
    public List<BikePartRewardViewWithLevel> BikePartElements;

    [Header("Soft Currency")]
    public GameObject SoftCurrencyParent;
    public TextMeshProUGUI SoftCurrencyAmount;
    public TextMeshProUGUI SoftCurrencyAmountOutline;

    [Header("CyclistCard")]
    public GameObject CyclistCardParent;
    public GameObject EmptyLabel;
    public CyclistCardView cardView;
    [Space]

    [Header("Prefabs")]
    public CyclistCardView CyclistCardPrefab;

    [SerializeField]
    private List<Material> rarityMaterials;

    private float randomOffset;
    private float animationTimer;
    /// <summary>
    /// Target scale of the cyclist card parent; Init resets it to the hidden size and UnlockContent
    /// sets it.
    /// </summary>
    private Vector3 finalCyclistCardSize = Vector3.zero;

    public bool IsPressed { get; private set; }
    public RewardCardViewType Type { get; private set; }

    void Update()
    {
        // The pulse runs on real time at a speed picked per card in Init, so cards drift out of
        // step; while pressed, the lines below override the x scale.
        float offset = Mathf.Sin(Time.realtimeSinceStartup * randomOffset) * FLOATING_MODIFIER;
        Transform.localScale = new Vector3(
            1 + offset,
            1 + offset,
            1);

        if (IsPressed)
        {
            // The flip uses scaled delta time, unlike the pulse.
            animationTimer += Time.deltaTime;

            if (animationTimer < .3f)
            {
                Transform.localScale = new Vector3(
                    Mathf.Lerp(1, 0, animationTimer / .3f),
                    Transform.localScale.y,
                    1);
            }
            else if (animationTimer < REVEAL_ANIMATION)
            {
                // Checking that no content is active yet makes UnlockContent run on the first
                // frame of the second half and not again.
                if (!BikePartsParent.activeSelf && !SoftCurrencyParent.activeSelf && !CyclistCardParent.activeSelf && !EmptyLabel.activeSelf)
                    UnlockContent();

                // Progress through the second half. At animationTimer 0.45 this is 0.5, so the
                // card is half open and the cyclist parent is halfway between the hidden and final
                // sizes.
                float timePassed = (animationTimer - .3f) / .3f;
                Transform.localScale = new Vector3(
                        Mathf.Lerp(0, 1, timePassed),
                        Transform.localScale.y,
                        1);

                CyclistCardParent.transform.localScale = Vector3.Lerp(CYCLIST_PARENT_HIDDEN_SIZE, finalCyclistCardSize, timePassed);
                // The outline grows by the same ratio as the cyclist parent; at the shown size,
                // 1.1 * 1.63 / 1.43, it ends near 1.25.
                Outline.localScale = (Vector3.one * 1.1f) * (CyclistCardParent.transform.localScale.x / CYCLIST_PARENT_HIDDEN_SIZE.x);
            }
            else
            {
                // Once the flip has passed 0.6 seconds, the final sizes are snapped in once,
                // covering frames that jumped past the end.
                if (CyclistCardParent.transform.localScale != finalCyclistCardSize)
                {
                    Transform.localScale = new Vector3(
                    1,
                    Transform.localScale.y,
                    1);

                    CyclistCardParent.transform.localScale = finalCyclistCardSize;
                    Outline.localScale = (Vector3.one * 1.1f) * (CyclistCardParent.transform.localScale.x / CYCLIST_PARENT_HIDDEN_SIZE.x);
                }
            }
        }
    }

    public void Init(ShopPackReward _packReward, uint cardId, uint rarityId, Action _callback)
    {
        packReward = _packReward;
        clickCallback = _callback;

        // cardId is cast straight to the enum, so 0, 1 and 2 map to soft currency, cyclist and
        // bike parts.
        Type = (RewardCardViewType)cardId;
        IsPressed = false;
        // rarityId is one-based: 1 selects the first material, so it must lie between 1 and the
        // material count; rarity 6 is also tinted grey.
        LeftBgPart.material = RightBgPart.material = rarityMaterials[((int)rarityId) - 1];
        LeftBgPart.color = RightBgPart.color = rarityId == 6 ? new Color(.5f, .5f, .5f) : Color.white;

        // Only empty soft currency or bike part rewards hide the card; a cyclist card stays
        // visible and may reveal coins or the empty label instead.
        bool hideCard =
                    Type == RewardCardViewType.SoftCurrency && packReward.softCurrency == 0 ||
                    Type == RewardCardViewType.BikeParts && (packReward.bikeParts == null || !(packReward.bikeParts.Count > 0));

        GameObject.SetActive(!hideCard);

        BikePartsParent.SetActive(false);
        SoftCurrencyParent.SetActive(false);
        CyclistCardParent.SetActive(false);
        EmptyLabel.SetActive(false);
        TapToRevealLabel.SetActive(true);
        CardButton.interactable = true;

        randomOffset = UnityEngine.Random.Range(2f, 7f);
        float offset = Mathf.Sin(Time.realtimeSinceStartup * randomOffset) * FLOATING_MODIFIER;
        Transform.localScale = new Vector3(
            1,
            1 + offset,
            1);

        CyclistCardParent.transform.localScale = finalCyclistCardSize = CYCLIST_PARENT_HIDDEN_SIZE;
        Outline.localScale = Vector3.one * 1.1f;
        CardGlow.SetActive(false);

        if (packReward.cyclistData != null)
        {

            if (cardView == null)
            {
                // The cyclist card view is created lazily under the cyclist parent and reused by
                // later Init calls.
                cardView = Instantiate(CyclistCardPrefab);
                cardView.transform.SetParent(CyclistCardParent.transform);
                cardView.GetComponent<RectTransform>().ResetAnchorsPositionAndSize();
            }

            cardView.gameObject.SetActive(true);
            cardView.IsForScoutingPopup = true;

            cardView.buildCard(new CyclistData(packReward.cyclistData, null), false);
            cardView.updateState();
            cardView.transform.localScale = Vector3.one * .8f;
            cardView.actionButton.enabled = false;
        }
        else
        {
            if (cardView != null)
            {
                cardView.gameObject.SetActive(false);
            }
        }

        // Skipped if bikeParts is null, which the hide check above allows.
        if (packReward.bikeParts != null)
        using (List<Selrolor.TdF.BikePartItemReward>.Enumerator partItem = packReward.bikeParts.GetEnumerator())
        {
            for (int i = 0; i < BikePartElements.Count; i++)
            {
                BikePartElements[i].SetActive(false);
                // With exactly three parts, the second slot is left empty: with four slots, the
                // parts fill slots 0, 2 and 3.
                if (packReward.bikeParts.Count == 3 && i == 1)
                    continue;

                if (partItem.MoveNext())
                {
                    BikePartElements[i].SetData(partItem.Current.Item.Type, partItem.Current.Item.Level, partItem.Current.Quantity, true);
                }
            }
        }

        // The base amount is shown first; a cyclist card without a cyclist instead shows the
        // amount times the multiplier when revealed.
        SoftCurrencyAmountOutline.text = SoftCurrencyAmount.text = packReward.softCurrency.ToString();
    }

    public void OnCardClick()
    {
        // The pressed flag limits the callback to one call per Init, and the button is disabled as
        // well.
        if (IsPressed == false)
        {
            animationTimer = 0f;
            IsPressed = true;
            CardButton.interactable = false;
            clickCallback();
        }
    }

    void UnlockContent()
    {
        if (Type == RewardCardViewType.BikeParts)
        {
            BikePartsParent.SetActive(packReward.bikeParts.Count > 0);
            EmptyLabel.SetActive(packReward.bikeParts.Count <= 0);
            CardGlow.SetActive(true);
            TapToRevealLabel.SetActive(false);
        }
        else if (Type == RewardCardViewType.Cyclist)
        {
            TapToRevealLabel.SetActive(false);
            if (packReward.cyclistData != null)
            {
                CyclistCardParent.SetActive(true);
                EmptyLabel.SetActive(false);
                finalCyclistCardSize = CYCLIST_PARENT_SHOWN_SIZE;
            }
            else
            {
                CyclistCardParent.SetActive(false);
                // A cyclist reward without a cyclist falls back to coins; for example, 100 with a
                // multiplier of 3 shows 300.
                SoftCurrencyAmountOutline.text = SoftCurrencyAmount.text = (packReward.softCurrency * packReward.softCurrencyMultiplier).ToString();
                SoftCurrencyParent.SetActive(packReward.softCurrency != 0);
                EmptyLabel.SetActive(packReward.softCurrency == 0);

                CardGlow.SetActive(true);
                finalCyclistCardSize = CYCLIST_PARENT_HIDDEN_SIZE;
            }
        }
        else if (Type == RewardCardViewType.SoftCurrency)
        {
            SoftCurrencyParent.SetActive(packReward.softCurrency != 0);
            EmptyLabel.SetActive(packReward.softCurrency == 0);

            CardGlow.SetActive(true);
            TapToRevealLabel.SetActive(false);
        }
    }
}
