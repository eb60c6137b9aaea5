/*
 * Drives the wheel screen visuals. InitializeUI resets the screen, loads the wheel and applies the
 * free or premium theme, chosen by whether the configuration's PriceInTokens is 0. DoUpdate reads
 * the wheel controller: it copies the rotation onto WoFWheelView, sets the loop sound pitch and
 * the lights progress, and pulses the title, glow and claim button. The other public methods move
 * the spin and claim buttons through the pressed, started, failed, won and claimed states.
 * rotationSound is held from RefreshUIAfterSpinStarted until ShowRewardsAnimation, and
 * activeLightsAnimator is picked by SetBackground.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TdF.Localization;
using System.Collections.Generic;
using Selrolor.WheelOfFortune;
using DG.Tweening;
using Selrolor.TdF;

namespace Selrolor.FenvaLin
{
    public class WoFScreenUIHandler : MonoBehaviour
    {
        /// <summary>
        /// One background image with a sprite and a scale for each theme. SetBackground applies the
        /// pair that matches the free or premium state.
        /// </summary>
        [System.Serializable] private class ReplaceableImage
        {
            public Image Image;
            public Sprite FreeSprite;
            public Sprite PremiumSprite;
            public Vector3 FreeScale;
            public Vector3 PremiumScale;
        }

        [Header("References")]

        [SerializeField]
        private WoFWheelView WheelView;
        [SerializeField]
        private WoFLightsAnimator FreeLightsAnimator;
        [SerializeField]
        private WoFLightsAnimator PaidLightsAnimator;
        [SerializeField]
        private CanvasParticleEmitter Confetti;
        [SerializeField]
        private CanvasParticleEmitter Stars;
        [SerializeField]
        private CanvasParticleEmitter PaidGlowParticles;
        [SerializeField]
        private CanvasParticleEmitter FreeGlowParticles;
        [SerializeField]
        private WoFSpinButton SpinButton;
        [SerializeField]
        private TextMeshProUGUI Message;
        [SerializeField]
        private TextMeshProUGUI Title;
        [SerializeField]
        private Button ClaimRewardButton;
        [SerializeField]
        private GameObject ClaimRewardLoader;
        [SerializeField]
        private TextMeshProUGUI ClaimRewardButtonLabel;
        [SerializeField]
        private Image BgGlow;
        [SerializeField]
        private List<Image> PaintableBgParts;
        [SerializeField]
        private List<ReplaceableImage> ReplaceableBgParts;

        [Header("Parameters")]

        [SerializeField]
        private AnimationCurve BgGlowAnimation;
        [SerializeField]
        private AnimationCurve TitleColorAnimation;
        [SerializeField]
        private AnimationCurve ClaimButtonSizeAnimation;

        /// <summary>
        /// Confetti and star particle colors for the free theme. premiumColors below is the paid
        /// theme's set.
        /// </summary>
        private static readonly Color[] freeColors = new[]
        {
            new Color(0f, 0f, 0.85f),
            new Color(0.330f, 0.750f, 1f),
            new Color(0.220f, 0.360f, 0.6f),
            new Color(0.0f, 1f, 1f),
            new Color(0.2f, 0.4f, 1f),
            new Color(0.0f, 0.4f, 1f),
            new Color(0.4f, 0.6f, 0.9f),
        };

        private static readonly Color[] premiumColors = new[]
        {
            Color.yellow,
            Color.red,
            new Color(1f, 0.75f, 0f),
            new Color(1f, 0.8f, 0.2f),
            new Color(1f, 0.9f, 0.2f),
            new Color(1f, 0.5f, 0.5f),
            new Color(0.93f, 0.22f, 0.55f),
        };
        
        /// <summary>
        /// Converts degrees per frame into pitch. At 50 fps (deltaTime 0.02) the modifier is 50 *
        /// 0.00125 = 0.0625, so a wheel turning 16 degrees per frame plays at pitch 1.
        /// </summary>
        private float soundSpeedModifier => 1f / Time.deltaTime * 0.00125f;
        private WoFLightsAnimator activeLightsAnimator;
        private AudioSource rotationSound;
        /// <summary>
        /// Smoothed per-frame rotation step. Each changed frame moves it 20 percent toward the new
        /// step, so starting from 0 with a 10-degree step it becomes 2.
        /// </summary>
        private float rotationDifference = 0f;
        private float rotationDifferenceFactor = 0.2f;

        /// <summary>
        /// The title's bottom colors, the glow alpha and the claim button scale follow curves
        /// evaluated at real time since startup, so they keep animating whatever Time.timeScale is.
        /// </summary>
        public void DoUpdate(IWheelOfFortune wheelController)
        {
            Color currentTitleColor = Color.Lerp(Color.white, new Color(0.917f, 0.670f, 0.01f, 1f), TitleColorAnimation.Evaluate(Time.realtimeSinceStartup));
            Title.colorGradient = new VertexGradient(Title.colorGradient.topLeft, Title.colorGradient.topRight, currentTitleColor, currentTitleColor);

            // The glow pulses only while the wheel is not rotating. While it rotates, the view is
            // touched only on frames where the controller's angle differs from the view's.
            if (wheelController.IsRotationStarted())
            {
                if (wheelController.GetRotationInDegrees() != WheelView.GetRotationInDegrees())
                {
                    if (rotationSound != null)
                    {
                        // This runs before the view takes the new angle, so the difference is this
                        // frame's step. A negative step clamps the pitch to 0.
                        rotationDifference += (wheelController.GetRotationInDegrees() - WheelView.GetRotationInDegrees() - rotationDifference) * rotationDifferenceFactor;
                        rotationSound.pitch = Mathf.Max(rotationDifference * soundSpeedModifier, 0);
                    }
                    
                    WheelView.SetRotationInDegrees(wheelController.GetRotationInDegrees());
                    
                    if (activeLightsAnimator != null)
                    {
                        activeLightsAnimator.SetCurrentProgress(wheelController.GetRotationProgress());
                    }
                }
            }
            else
            {
                BgGlow.color = new Color(BgGlow.color.r, BgGlow.color.g, BgGlow.color.b, Mathf.Lerp(0.5f, 1f, BgGlowAnimation.Evaluate(Time.realtimeSinceStartup)));
            }

            if(ClaimRewardButton.interactable)
                ClaimRewardButton.transform.localScale = Vector3.one * ClaimButtonSizeAnimation.Evaluate(Time.realtimeSinceStartup);
        }

        /// <summary>
        /// ResetUI runs first so that the previous claim state, glow scale and rotation do not
        /// carry over. A non-null wonReward shows the claim state instead of setting up the spin
        /// button. On non-HD quality the confetti and star emitters are deactivated.
        /// </summary>
        public void InitializeUI(WoFConfiguration currentConfiguration, bool spinButtonInteractable, bool spinLabelVislbe, int tokenCount, int blueTokenCount, TdF.WoFRewardTdF wonReward = null)
        {
            ResetUI();
            WheelView.SetData(currentConfiguration);
            SetBackground(currentConfiguration.PriceInTokens == 0, tokenCount, blueTokenCount);

            if (wonReward != null)
            {
                ShowRewards(wonReward);
            }
            else
            {
                SpinButton.SetState(false, spinButtonInteractable);
                SpinButton.SetVisibleLabel(spinLabelVislbe);
            }

            if (!Controller.Instance.QualityHD)
            {
                Confetti.gameObject.SetActive(false);    
                Stars.gameObject.SetActive(false);    
            }
        }

        public void ShowRewards(TdF.WoFRewardTdF wonReward)
        {
            // With a quantity of 3, this gives the footer text, a space, "3", a space and the
            // localized reward name.
            string reward = LocalizationManager.Instance.GetLocalizedString("ID_WOF_FOOTER_REWARD") + " " + wonReward.Quantity + " " + wonReward.LocalizedName; 
            ClaimRewardButton.gameObject.SetActive(true);
            ClaimRewardButton.interactable = true;
            ClaimRewardButtonLabel.color = Color.white;
            ClaimRewardLoader.gameObject.SetActive(false);
            Message.text = reward;
        }

        public void ShowRewardsAnimation(TdF.WoFRewardTdF wonReward)
        {
            // Dropping the AudioSource reference stops DoUpdate from setting the pitch once the
            // loop has stopped. The smoothing starts again from 0 on the next spin.
            rotationDifference = 0f;
            rotationSound = null;
            SoundManager.Instance.StopSound("WOF_SOUND_LOOP");
            SoundManager.Instance.PlaySound("COLLECT_POINTS", false);
            SoundManager.Instance.PlaySound("PODIUM", false);
            BgGlow.rectTransform.DOPunchScale(new Vector3(0, 0.2f, 0), 0.5f, 1, 1);

            Confetti.RestartEmitter();
            WheelView.GreyOutRewards(wonReward);
        }

        public void OnSpinButonPressed()
        {
            // The waiting popup and the loader stay until RefreshUIAfterSpinStarted or
            // RefreshUIAfterSpinFailure is called.
            Helpers.ShowWaitingPopup(true);
            SpinButton.SetState(true, false);
            SoundManager.Instance.PlaySound("MENU_POPUP", false);
        }

        public void SetSpinPrice(string spinPrice)
        {
            SpinButton.SetPriceLabel(spinPrice);
        }

        public void OnClaimRewardPressed()
        {
            ClaimRewardButton.gameObject.SetActive(false);
            ClaimRewardLoader.gameObject.SetActive(true);
            SoundManager.Instance.PlaySound("CLAIM_REWARD", false);
        }

        public void RefreshUIAfterSpinStarted()
        {
            Helpers.ShowWaitingPopup(false);
            SpinButton.SetState(false, false);
            // DoUpdate does not pulse the glow while the wheel rotates, so the glow is left at
            // full alpha.
            BgGlow.color = new Color(BgGlow.color.r, BgGlow.color.g, BgGlow.color.b, 1f);
            // The AudioSource is kept so that DoUpdate can drive its pitch from the wheel speed.
            rotationSound = SoundManager.Instance.PlaySound("WOF_SOUND_LOOP", true);
        }

        public void RefreshUIAfterSpinFailure(bool spinLabelVisible)
        {
            Helpers.ShowWaitingPopup(false);
            SpinButton.SetState(false, true);
            SpinButton.SetVisibleLabel(spinLabelVisible);
        }

        public void RefreshUIAfterClaimingFailure()
        {
            ClaimRewardButton.gameObject.SetActive(true);
            ClaimRewardLoader.gameObject.SetActive(false);
        }

        /// <summary>
        /// The footer uses the plural text, with "{1}" replaced by the count, only when there is
        /// more than one token; 3 blue tokens put "3" in place of "{1}". A count of 0 or 1 falls
        /// back to the single-spin text. Free spins count blue tokens and paid spins count premium
        /// tokens.
        /// </summary>
        private void SetBackground(bool freeSpin, int numberOfPremiumSpinTokens, int blueTokenCount)
        {
            Color color = freeSpin ? new Color(0.3f, 0.9f, 1f) : new Color(1f, 0.69f, 0f , 31f);

            for (int i = 0; i < PaintableBgParts.Count; i++)
            {
                PaintableBgParts[i].color = color;
            }

            for (int i = 0; i < ReplaceableBgParts.Count; i++)
            {
                ReplaceableBgParts[i].Image.sprite = freeSpin ? ReplaceableBgParts[i].FreeSprite : ReplaceableBgParts[i].PremiumSprite;
                ReplaceableBgParts[i].Image.transform.localScale = freeSpin ? ReplaceableBgParts[i].FreeScale : ReplaceableBgParts[i].PremiumScale;
            }

            // ChangeActiveLights also sets activeLightsAnimator, which DoUpdate needs to report
            // lights progress.
            ChangeActiveParticles(freeSpin);
            ChangeActiveLights(freeSpin);
            ChangeParticlesColor(freeSpin);

            if (freeSpin)
            {
                if (blueTokenCount > 1)
                {
                    Message.text = LocalizationManager.Instance.GetLocalizedString("ID_BLUE_SPIN_TOKEN_MORE").Replace("{1}", blueTokenCount.ToString());
                }
                else
                {
                    Message.text = LocalizationManager.Instance.GetLocalizedString("ID_WOF_FOOTER_FREE_SPIN");
                }
            }
            else
            {
                if (numberOfPremiumSpinTokens > 1)
                {
                    Message.text = LocalizationManager.Instance.GetLocalizedString("ID_PREMIUM_SPIN_TOKEN_MORE").Replace("{1}", numberOfPremiumSpinTokens.ToString());
                }
                else
                {
                    Message.text = LocalizationManager.Instance.GetLocalizedString("ID_WOF_FOOTER_PREMIUM_SPIN");
                }
            }
        }

        private void ChangeActiveParticles(bool freeSpin)
        {
            // Both emitters restart before one is deactivated, so the one left active starts
            // fresh.
            FreeGlowParticles.RestartEmitter();
            PaidGlowParticles.RestartEmitter();

            FreeGlowParticles.gameObject.SetActive(freeSpin);
            PaidGlowParticles.gameObject.SetActive(!freeSpin);
        }

        private void ChangeActiveLights(bool freeSpin)
        {
            FreeLightsAnimator.gameObject.SetActive(freeSpin);
            PaidLightsAnimator.gameObject.SetActive(!freeSpin);
            activeLightsAnimator = freeSpin ? FreeLightsAnimator : PaidLightsAnimator;
        }

        private void ChangeParticlesColor(bool freeSpin)
        {
            Color[] currentColors = freeSpin ? freeColors : premiumColors;
            Confetti.ParticleColorsArray = currentColors;
            Stars.ParticleColorsArray = currentColors;
        }

        /// <summary>
        /// Leaves the claim button visible but disabled with a grey label, and the spin button
        /// non-interactable. It also kills tweens on the glow image, resets its scale and puts the
        /// wheel back to 0 degrees.
        /// </summary>
        private void ResetUI()
        {
            SpinButton.SetState(false, false);
            SpinButton.SetVisibleLabel(true);
            ClaimRewardButton.gameObject.SetActive(true);
            ClaimRewardButton.interactable = false;
            ClaimRewardButtonLabel.color = new Color(0.75f, 0.75f, 0.75f);
            ClaimRewardLoader.gameObject.SetActive(false);
            BgGlow.DOKill();
            BgGlow.rectTransform.localScale = Vector3.one;
            WheelView.SetRotationInDegrees(0);
        }
    }
}
