/*
 * Shows one reward row on a result screen. Setup picks the icon group, label text and background
 * from an integer reward type and an achieved flag, then can restart a timer-driven entrance
 * animation. Update advances that animation each frame through phases in order: a per-type delay,
 * a fade-and-stretch appearance, a slide with shrink, and then an icon pop running alongside an
 * endless outline glow. StartGivingRewardAnimation launches the matching particle effect only
 * after the slide phase has run out. Setup hides the rewarded-video button; callers can show and
 * relabel it later, and clicks go to the callback given to Setup.
 */
using TdF.Localization;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF
{
    public class ResultScreenRewardObject : MonoBehaviour
    {
        [SerializeField] private Image backgroundAchievedImage;
        [SerializeField] private Image backgroundAchievedImageOutline;
        [SerializeField] private Image backgroundFailed;
        [SerializeField] private TextMeshProUGUI rewardTypeLabel;
        [SerializeField] private TextMeshProUGUI rewardAmountLabel;
        [SerializeField] private GameObject softRewardParent;
        [SerializeField] private GameObject xpRewardParent;
        [SerializeField] private GameObject bikePartsRewardParent;
        [SerializeField] private GameObject hardRewardParent;
        [SerializeField] private BikePartRewardViewWithLevel bikePartsReward;
        [SerializeField] private GameObject clubPointsRewardParent;
        [SerializeField] private GameObject rewardedAdButton;
        [SerializeField] private TextMeshProUGUI rewardedAdLabel;

        [SerializeField] private GenericParticleFillEffect coinsParticleEffect;
        [SerializeField] private GenericParticleFillEffect xpParticleEffect;
        [SerializeField] private GenericParticleFillEffect bikePartsParticleEffect;
        [SerializeField] private GenericParticleFillEffect cashParticleEffect;
        [SerializeField] private GenericParticleFillEffect clubPointsParticleEffect;

        [SerializeField] private CanvasGroup canvasGroupReference;
        [SerializeField] private RectTransform transformForScale;
        [SerializeField] private float appearanceTime;
        [SerializeField] private float movementTime;
        [SerializeField] private float movementValue;
        [SerializeField] private float iconAnimationTime;
        [SerializeField] private float iconAnimationValue;
        [SerializeField] private float glowingLoopTime;
        [SerializeField] private Color glowingColorA;
        [SerializeField] private Color glowingColorB;

        [SerializeField] private float delayTime1;
        [SerializeField] private float delayTime2;
        [SerializeField] private float delayTime3;
        [SerializeField] private float delayTime4;
        [SerializeField] private float delayTime5;

        [SerializeField] private UnityEngine.UI.CanvasParticleEmitter particles;

        /// <summary>
        /// Setup replaces this with its argument, which may be null. Only the first entry is ever
        /// read.
        /// </summary>
        private List<BikePartItemReward> bikePartsToGive = new List<BikePartItemReward>();

        /// <summary>
        /// These timers count down from the full durations that RestartAnimation sets. Each phase
        /// runs only while the timers of the earlier phases are at or below zero.
        /// </summary>
        private float delayTimer;
        private float appearanceTimer;
        private float movementTimer;
        private float iconAnimationTimer;
        private float glowingLoopTimer;
        /// <summary>
        /// Flips at the end of each glow period, so the outline swings from one color to the other
        /// and back.
        /// </summary>
        private bool goingBack;
        private bool achieved;
        private Action onWatchRewardedVideo;

        /// <summary>
        /// Reward kind: 0 and 1 share the soft-currency icon group, 2 is XP, 3 bike parts, 4 hard
        /// currency, 5 club points. It also chooses the delay, the label key and the particle
        /// effect.
        /// </summary>
        private int type;
        private BikePartType bikePartTypeBeingGiven;

        /// <summary>
        /// Used for the amount label once a rewarded video has added something extra.
        /// </summary>
        private static readonly Color GOLD_COLOR = new Color(242.0f / 255.0f, 208.0f / 255.0f, 55.0f / 255.0f);


        /// <summary>
        /// Runs even when Setup skipped the animation. If RestartAnimation has never run, every
        /// timer is still zero, so each frame goes straight to the glow loop.
        /// </summary>
        private void Update()
        {
            UpdateAnimation();
        }

        /// <summary>
        /// The parent objects for hard currency and club points are optional and are skipped when
        /// unassigned.
        /// </summary>
        public void Setup(Action _onWatchRewardedVideo, bool _achieved, int _type, int amountToGive, List<BikePartItemReward> _bikePartsToGive = null, bool withAnimation = true, bool showGenericBikePart = false)
        {
            this.onWatchRewardedVideo = _onWatchRewardedVideo;
            this.type = _type;
            this.bikePartsToGive = _bikePartsToGive;
            this.achieved = _achieved;

            backgroundAchievedImage.gameObject.SetActive(achieved);
            backgroundAchievedImageOutline.gameObject.SetActive(achieved);
            backgroundFailed.gameObject.SetActive(!achieved);

            softRewardParent.SetActive(type == 0 || type == 1);
            xpRewardParent.SetActive(type == 2);
            bikePartsRewardParent.SetActive(type == 3);
            if (hardRewardParent != null)
            {
                hardRewardParent.SetActive(type == 4);
            }
            if (clubPointsRewardParent != null)
            {
                clubPointsRewardParent.SetActive(type == 5);
            }

            // This fallback is used only when no bike-part list is given. It then feeds the label
            // key for type 3.
            BikePartType bikePartTypeToShow = BikePartType.FRAME;

            // With a non-empty list, the shown amount becomes the first entry's quantity whatever
            // the type is, and the passed amountToGive is ignored.
            if (bikePartsToGive != null && bikePartsToGive.Count > 0)
            {
                bikePartTypeToShow = bikePartsToGive[0].Item.Type;

                bikePartsReward.SetData(bikePartsToGive[0].Item.Type, bikePartsToGive[0].Item.Level, bikePartsToGive[0].Quantity, true, showGenericBikePart);
                amountToGive = bikePartsToGive[0].Quantity;
            }

            rewardAmountLabel.color = Color.white;
            rewardAmountLabel.text = "+" + amountToGive.ToString();

            if (type == 0 || type == 1 || type == 2 || type == 4 || type == 5)
            {
                // Type 0 picks the soft key, 4 the hard key, 5 the clan key, and anything else the
                // XP key. The check below then overrides this for type 1.
                string locKey = type == 0 ? "ID_SHOP_SOFT_CURRENCY" : type == 4 ? "ID_SHOP_HARD_CURRENCY" : type == 5 ? "ID_CLAN_EVENT_POINTS" : "ID_XP_POINTS";
                if (type == 1)
                {
                    locKey = "ID_STAFF_MANAGER";
                }
                rewardTypeLabel.text = LocalizationManager.Instance.GetLocalizedString(locKey);
            }
            else
            {
                if (showGenericBikePart)
                {
                    rewardTypeLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_BUY_SHOP_REWARD_BIKEPARTS");
                }
                else
                {
                    // The key is the enum name, with a suffix added when exactly one is given. For
                    // example, FRAME with amount 1 looks up "FRAME_SINGULAR", and with amount 3 it
                    // looks up "FRAME".
                    rewardTypeLabel.text = LocalizationManager.Instance.GetLocalizedString(bikePartTypeToShow.ToString() + (amountToGive == 1 ? "_SINGULAR" : string.Empty));
                }
            }
            // Every Setup starts with the video button hidden. Callers re-show it through
            // ShowRewardVideoButton.
            HideRewardVideoButton();

            if (withAnimation)
            {
                SetupAnimation();
            }
        }

        private void SetupAnimation()
        {
            RestartAnimation();
        }

        private void RestartAnimation()
        {
            // Types 0, 1, 2 and 5 each have their own delay. Type 3, type 4 and any other value
            // share delayTime4.
            delayTimer = type == 0 ? delayTime1 : type == 1 ? delayTime2 : type == 2 ? delayTime3 : type == 5 ? delayTime5 : delayTime4;
            goingBack = false;
            appearanceTimer = appearanceTime;
            movementTimer = movementTime;
            iconAnimationTimer = iconAnimationTime;
            glowingLoopTimer = glowingLoopTime;

            // All three backgrounds restart at color A, so the glow and appearance phases start
            // from a known color.
            backgroundAchievedImage.color = glowingColorA;
            backgroundAchievedImageOutline.color = glowingColorA;
            backgroundFailed.color = glowingColorA;

            // Particles stay hidden and stopped until the icon pop finishes.
            particles.gameObject.SetActive(false);
            particles.transform.localScale = Vector3.zero;
            particles.StopEmitter();

            // The icons start at the pop's starting scale, and the icon phase grows them to 1.
            softRewardParent.transform.localScale = new Vector3(iconAnimationValue, iconAnimationValue, 1.0f);
            xpRewardParent.transform.localScale = new Vector3(iconAnimationValue, iconAnimationValue, 1.0f);
            bikePartsRewardParent.transform.localScale = new Vector3(iconAnimationValue, iconAnimationValue, 1.0f);

            canvasGroupReference.alpha = 0.0f;

            // The row starts invisible and at scale zero, offset vertically by movementValue. The
            // slide phase brings that offset back to zero.
            transformForScale.localScale = Vector3.zero;
            transformForScale.localPosition = new Vector3(transformForScale.localPosition.x, movementValue, transformForScale.localPosition.z);
        }

        private void UpdateAnimation()
        {
            // Unscaled time keeps the animation running while the game's time scale is slowed or
            // zero.
            float deltaTime = Time.unscaledDeltaTime;

            // Leftover time after a timer crosses zero is not carried into the next phase. That
            // phase starts on the following frame.
            if (delayTimer > 0.0f)
            {
                delayTimer -= deltaTime;
            }
            else
            {
                if (appearanceTimer > 0.0f)
                {
                    appearanceTimer -= deltaTime;
                    // percent falls from 1 to 0 and can dip below 0 on the last frame. The
                    // background and canvas alpha move from color B toward color A.
                    float percent = appearanceTimer / appearanceTime;
                    SetNeededColor(2, percent);
                    // Only X stretches, from 0 to 2, while Y and Z stay at 2. Halfway through,
                    // with percent 0.5, X is 1. A negative percent is capped at 2 by Min.
                    transformForScale.localScale = new Vector3(Mathf.Min(2.0f, 2.0f - percent * 2.0f), 2.0f, 2.0f);
                }
                else if (movementTimer > 0.0f)
                {
                    movementTimer -= deltaTime;
                    // progress rises from 0 to 1. It is capped at 1 when the timer overshoots
                    // below zero.
                    float progress = Mathf.Min(1.0f, 1.0f - movementTimer / movementTime);
                    SetNeededColor(3, progress);
                    // The offset eases out with a fourth power. At progress 0.5 it is still 0.9375
                    // of movementValue, and it reaches 0 at the end.
                    transformForScale.localPosition = new Vector3(transformForScale.localPosition.x, movementValue * Mathf.Max(0.0f, 1.0f - progress * progress * progress * progress), transformForScale.localPosition.z);
                    // The scale shrinks from 2 to 1 on a square curve. At progress 0.5 it is 1.75.
                    transformForScale.localScale = new Vector3(2.0f - progress * progress, 2.0f - progress * progress, 2.0f - progress * progress);
                }
                else
                {
                    if (iconAnimationTimer > 0.0f)
                    {
                        iconAnimationTimer -= deltaTime;
                        float percent = Mathf.Max(0.0f, iconAnimationTimer / iconAnimationTime);
                        // The icons grow from iconAnimationValue to 1, fast at first and slowing
                        // down. With a value of 0.5 and percent 0.5, the scale is 1 − 0.5 × 0.25 =
                        // 0.875.
                        float scaleAmount = 1.0f - (1.0f - iconAnimationValue) * percent * percent;

                        softRewardParent.transform.localScale = new Vector3(scaleAmount, scaleAmount, 1.0f);
                        xpRewardParent.transform.localScale = new Vector3(scaleAmount, scaleAmount, 1.0f);
                        bikePartsRewardParent.transform.localScale = new Vector3(scaleAmount, scaleAmount, 1.0f);

                        // This is checked only inside the block that runs while the timer was
                        // still positive. So the emitter starts once, on the frame the timer
                        // crosses zero, and only for achieved rewards when performance
                        // optimization is off.
                        if (iconAnimationTimer <= 0.0f && achieved && !Controller.Instance.ShouldOptimizePerformance)
                        {
                            particles.gameObject.SetActive(true);
                            particles.transform.localScale = Vector3.one;
                            particles.StartEmitter();
                        }
                    }

                    // The glow runs from the end of the slide onward, in parallel with the icon
                    // pop. It never stops.
                    glowingLoopTimer -= deltaTime;
                    if (glowingLoopTimer <= 0.0f)
                    {
                        glowingLoopTimer = glowingLoopTime;
                        goingBack = !goingBack;
                    }
                    // This also guards the division when glowingLoopTime is zero, since the timer
                    // is then reset to zero and the block is skipped.
                    if (glowingLoopTimer > 0.0f)
                    {
                        // percent climbs from 0 to 1 during a period and is mirrored on the way
                        // back. The outline therefore ping-pongs between colors A and B.
                        float percent = 1.0f - glowingLoopTimer / glowingLoopTime;
                        if (goingBack)
                        {
                            percent = 1.0f - percent;
                        }

                        SetNeededColor(1, percent);
                    }
                }
            }
        }

        /// <summary>
        /// Per-channel unclamped blend: percent 0 gives A and percent 1 gives B. For example, A.r =
        /// 1, B.r = 0.5 and percent 0.4 give 0.8. The blended alpha is also passed on as the canvas
        /// alpha.
        /// </summary>
        private void SetNeededColor(int type, float percent)
        {
            SetColor(type, new Color(glowingColorA.r - (glowingColorA.r - glowingColorB.r) * percent,
                                     glowingColorA.g - (glowingColorA.g - glowingColorB.g) * percent,
                                     glowingColorA.b - (glowingColorA.b - glowingColorB.b) * percent,
                                     glowingColorA.a - (glowingColorA.a - glowingColorB.a) * percent),
                                     glowingColorA.a - (glowingColorA.a - glowingColorB.a) * percent);
        }

        /// <summary>
        /// Type 1 tints only the outline. Type 2 tints both backgrounds and sets the group's alpha.
        /// Other values change nothing.
        /// </summary>
        private void SetColor(int type, Color color, float alphaCanvas)
        {
            if (type == 1)
            {
                backgroundAchievedImageOutline.color = color;
            }
            else if (type == 2)
            {
                backgroundAchievedImage.color = color;
                backgroundFailed.color = color;
                canvasGroupReference.alpha = alphaCanvas;
            }
        }

        /// <summary>
        /// Ignored when target is null or while the slide phase is still running. Callers must wait
        /// for the entrance to reach the icon phase, or call it before any animation was ever
        /// restarted.
        /// </summary>
        public void StartGivingRewardAnimation(Transform target, int amount)
        {
            if (target != null)
            {
                if (movementTimer <= 0.0f)
                {
                    if (type == 0 && coinsParticleEffect != null)
                    {
                        coinsParticleEffect.StartAnimation(target, amount);
                    }
                    if (type == 1 && coinsParticleEffect != null)
                    {
                        // Type 1 reuses the coin effect, but adds 0.3 seconds to that effect's
                        // current delay before starting.
                        coinsParticleEffect.OverrideDelay(coinsParticleEffect.GetDelay() + 0.3f);
                        coinsParticleEffect.StartAnimation(target, amount);
                    }
                    if (type == 2 && xpParticleEffect != null)
                    {
                        xpParticleEffect.StartAnimation(target, amount);
                    }
                    if (type == 3 && bikePartsParticleEffect != null)
                    {
                        bikePartsParticleEffect.StartAnimation(target, amount);
                    }
                    if (type == 4 && cashParticleEffect != null && cashParticleEffect != null)
                    {
                        cashParticleEffect.StartAnimation(target, amount);
                    }
                    if (type == 5 && clubPointsParticleEffect != null && clubPointsParticleEffect != null)
                    {
                        clubPointsParticleEffect.StartAnimation(target, amount);
                    }
                }
            }
        }

        /// <summary>
        /// A positive value is shown as a flat bonus. Otherwise the percent is shown with no
        /// decimals, so 12.6 becomes "+13%".
        /// </summary>
        public void ShowRewardVideoButton(int value, float percent)
        {
            rewardedAdButton.SetActive(true);

            if (value > 0)
            {
                rewardedAdLabel.text = "+" + value.ToString();
            }
            else
            {
                rewardedAdLabel.text = "+" + percent.ToString("0") + "%";
            }
        }

        public void HideRewardVideoButton()
        {
            rewardedAdButton.SetActive(false);
        }

        /// <summary>
        /// The label shows the new total, not the added part. Gold marks that a bonus was applied,
        /// and white is restored when additional is zero or less.
        /// </summary>
        public void UpdateWithRewardedVideo(int additional, int total)
        {
            rewardAmountLabel.color = additional > 0 ? GOLD_COLOR : Color.white;
            rewardAmountLabel.text = "+" + total.ToString();
        }

        /// <summary>
        /// Does nothing when Setup was given no callback.
        /// </summary>
        public void OnWatchRewardClicked()
        {
            onWatchRewardedVideo?.Invoke();
        }
    }
}
