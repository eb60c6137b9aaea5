    /*
     * Runs a team-management screen. It shows the cyclist cards of the selected team set, an
     * animated average-rating meter, the team-set buttons with their locked, unlockable and normal
     * states, and the flag and jersey pickers. Build runs once (from Start when AutoBuild is set):
     * it creates the cards, wires the button listeners and selects the saved team number through
     * changeTeam. changeTeam shows the unlock panel for a locked slot; otherwise it refreshes
     * cards and rating and calls TriggerFullRefresh, which comes back in through FullRefresh with
     * fromRefresh set so the chain stops. Cyclist edits go to the player's team data and, during
     * an in-progress career competition, to that competition too.
     */
    using System;
    using System.Collections.Generic;
    using DG.Tweening;
    using Selrolor.Authentication;
    using Selrolor.Playlive.Entities;
    using Selrolor.Playlive.Logging;
    using TdF.Localization;
    using TdF.Player;
    using TdF.ResourcesManagement.Loading;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// The extension points for subclasses are Build, updateCards and RefreshCompatibilityBar,
    /// which are virtual. The selected team index they share lives in GameDataManager's
    /// MultiplayerStateData, not in this component.
    /// </summary>
    public class TeamController : MonoBehaviour
    {
        /// <summary>
        /// Image on the nationality button. ChangeFlagButton loads into it and does nothing while
        /// it is unassigned.
        /// </summary>
        [SerializeField] private Image currentNationalityFlag;
        [SerializeField] private FlagSelectionScreen flagSelectionScreen;
        [SerializeField] private RectTransform flagSelectionScreenRectTransform;
        /// <summary>
        /// Placeholder put on the jersey image before the real jersey sprite is requested, so the
        /// previous jersey is not shown while loading.
        /// </summary>
        [SerializeField] private Sprite loaderSprite;
        [SerializeField] private Image currentJersey;
        [SerializeField] private JerseyShop jerseyShop;
        [SerializeField] private RectTransform jerseyShopRectTransform;
        [SerializeField] private GameObject editTeamNameIcon;

        /// <summary>
        /// Drives the replace-cyclist panel. When it is null, ToReplaceCards navigates to the team
        /// screen instead of opening the panel.
        /// </summary>
        public ReplacementController replacmentController;
        public GameObject teamListPanel;
        public GameObject buttonListPanel;
        public GameObject teamRatingPanel;
        public GameObject unlockPanel;
        public Button purchaseUnlockButton;
        /// <summary>
        /// Card views found under teamListPanel. Index a shows cyclist a of GetCurrentCyclists and
        /// is the slot id passed to selectCard and replace.
        /// </summary>
        public CyclistCardView[] cardList;
        public GameObject PrefabCard;
        /// <summary>
        /// Slot index that replace writes into. It is set by selectCard or replaceCyclistOnSlot
        /// before replace runs.
        /// </summary>
        public int currentSelectedID;

        public TextMeshProUGUI averageLabel;
        public RectTransform averageFill;
        public RectTransform averageBackground;
        public CanvasGroup averageCanvasGroup;

        /// <summary>
        /// Cyclist on the tapped slot. It is given to the change-cards modal as the current cyclist
        /// and to swapCards.
        /// </summary>
        public CyclistData currenteSelectedCyclist;
        public TextMeshProUGUI LabelTeamName;
        public TextMeshProUGUI reachLevelLabel;
        public TextMeshProUGUI reachLevelLabelSimplified;
        public TextMeshProUGUI unlockPriceLabel;
        public TextMeshProUGUI unlockSoftPriceLabel;

        public GameObject buttonSoft;
        public GameObject buttonHard;
        public RectTransform middlePanel;
        public RectTransform replacePanel;
        public CanvasGroup parentCanvasGroup;

        /// <summary>
        /// Invoked after every switch between team management, replace, flag and jersey views.
        /// Listeners can then read inReplace, FlagSelectionOpened and JerseyShopOpened.
        /// </summary>
        internal Action<TeamController> changeEnvironmentCallback;
        /// <summary>
        /// Invoked at the start of each changeTeam that is not blocked, before the selected team
        /// number is overwritten.
        /// </summary>
        internal Action changeTeamSetCallback;

        /// <summary>
        /// Team-set buttons collected in Build. A button's index is the team slot number it
        /// selects.
        /// </summary>
        TeamsetButton[] buttonList;
        bool forMultiplayer;
        /// <summary>
        /// Cyclist picked in the replacement list. It is held until the change-cards modal
        /// confirms, because changeCards reads it later.
        /// </summary>
        CyclistData cyclistToChange;

        public bool inReplace;
        public bool FlagSelectionOpened;
        public bool JerseyShopOpened;
        public bool isForCareer;
        /// <summary>
        /// While true, selectCard and changeTeam return at once. Build resets it to false.
        /// </summary>
        public bool blockListeners = false;
        /// <summary>
        /// Makes Build run once; later calls return immediately.
        /// </summary>
        public bool Built = false;
        public bool isBusyMode = false;
        /// <summary>
        /// Remembers a HideTeamSets request so that initButtons and updateButtons hide the sets
        /// again after they run.
        /// </summary>
        private bool teamsetsShouldBeHidden = false;

        public bool AutoBuild = true;

        /// <summary>
        /// Counts down in Update, and the fill only moves during the last second. The initial 1.5
        /// gives a 0.5 s wait; updateAverage sets 2, giving a 1 s wait.
        /// </summary>
        float animationTimer = 1.5f;


        /// <summary>
        /// Final anchorMax.x of the rating fill, in the range 0 to 1.
        /// </summary>
        float averageFillanchorMaxTarget;
        bool defaultRatingSet = false;

        /// <summary>
        /// Set true by Build and cleared by the first updateButtons call that highlights a team-set
        /// button.
        /// </summary>
        private bool firstButtonUpdate = true;

        /// <summary>
        /// With AutoBuild off, the owner must call Build itself before the screen is usable.
        /// </summary>
        void Start()
        {
            if (AutoBuild)
            {
                Build();
            }
        }

        /// <summary>
        /// Refreshes every card each time the object is re-enabled. The null check covers the case
        /// where no cards have been collected yet.
        /// </summary>
        void OnEnable()
        {
            if (cardList != null)
            {
                for (int a = 0; a < cardList.Length; a++)
                {
                    cardList[a].update();
                }
            }
        }

        // Update is called once per frame
        void Update()
        {
            // Eases the fill toward its target. Each frame closes deltaTime*5 of the remaining
            // gap; at 60 fps that is about 8.3% of the gap per frame.
            if (animationTimer > 0)
            {
                animationTimer -= Time.deltaTime;
                if (animationTimer < 1)
                {
                    averageFill.anchorMax = new Vector2(averageFill.anchorMax.x + (averageFillanchorMaxTarget - averageFill.anchorMax.x) * Time.deltaTime * 5, 1);
                    averageFill.anchoredPosition = Vector2.zero;
                    // When the countdown passes zero, the fill snaps exactly to the target,
                    // because the easing alone never quite reaches it.
                    if (animationTimer <= 0)
                    {
                        averageFill.anchorMax = new Vector2(averageFillanchorMaxTarget, 1);
                        averageFill.anchoredPosition = Vector2.zero;
                    }
                }
            }
            else if (defaultRatingSet)
            {
                averageFill.anchorMax = new Vector2(averageFillanchorMaxTarget, 1);
                averageFill.anchoredPosition = Vector2.zero;
                defaultRatingSet = true;
            }
        }

        public virtual void Build()
        {
            // The Built flag is set before any other work, so a call made re-entrantly during
            // Build also returns early.
            if (Built)
                return;

            Built = true;

            blockListeners = false;

            if (unlockPanel)
                unlockPanel.SetActive(false);

            Controller.Instance.InitCheck();

            if (LabelTeamName != null && PlayerProfile.Instance.UniqueTeamName != null)
            {
                LabelTeamName.text = PlayerProfile.Instance.UniqueTeamName;
            }

            // A null or empty saved nationality is replaced by "FRANCE" and written back to player
            // state, so the flag loader always gets a key.
            if (GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamNationality == null || GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamNationality == string.Empty)
            {
                GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamNationality = "FRANCE";
            }

            // Both buttons show the player's saved choices; the jersey data passed in must not be
            // null when the jersey image is assigned.
            ChangeFlagButton(GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamNationality);
            ChangeJerseyButton(GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamJersey);

            if (flagSelectionScreenRectTransform != null)
                flagSelectionScreenRectTransform.gameObject.SetActive(false);

            if (jerseyShopRectTransform != null)
                jerseyShopRectTransform.gameObject.SetActive(false);

            // ForceStartScroller is called while the replace panel is still active, before it is
            // deactivated.
            if (replacePanel != null)
            {
                replacmentController.ForceStartScroller();
                replacePanel.gameObject.SetActive(false);
            }

            firstButtonUpdate = true;
            // Gathers the team-set buttons and destroys the CyclistCardView components held in
            // cardList before the new cards are created.
            if (buttonListPanel != null)
            {

                buttonList = buttonListPanel.GetComponentsInChildren<TeamsetButton>();
                for (int a = 0; a < cardList.Length; a++)
                    Destroy(cardList[a]);
            }

            // Creates five cards from the prefab. worldPositionStays is false, so each card takes
            // its layout from the panel and not from its spawn position.
            for (int a = 0; a < 5; a++)
            {
                GameObject card = Instantiate(PrefabCard);
                Helpers.ResetAnchorsPositionAndSize(card.GetComponent<RectTransform>());
                card.transform.SetParent(teamListPanel.transform, false);
            }

            if (teamListPanel != null)
            {
                // Plain GetComponentsInChildren skips inactive objects, so cardList holds the
                // active card views in hierarchy order, matching cyclist order.
                cardList = teamListPanel.GetComponentsInChildren<CyclistCardView>();

                // Listeners are wired before the cards are built, and changeTeam runs last so the
                // saved team also decides the unlock-panel and button states.
                initButtons();
                showCards();
                changeTeam(GameDataManager.Instance.MultiplayerStateData.SelectedTeamNumber);
                // The purchase button goes through openUnlockModal, which buys straight away when
                // the slot is affordable.
                purchaseUnlockButton.onClick.AddListener(() =>
                {
                    SoundManager.Instance.PlaySound("MENU_SELECT");
                    openUnlockModal();
                });
            }

            // The edit icon is shown only while the name is unchanged, the same condition
            // TeamNameTapped checks.
            if (editTeamNameIcon != null)
            {
                editTeamNameIcon.SetActive(!PlayerProfile.Instance.WasNameChanged());
            }
        }

        /// <summary>
        /// Buys the next team slot if affordable. On success it refreshes the buttons, hides the
        /// unlock panel, recomputes the rating and replays the card fade. A failed or unaffordable
        /// purchase opens the not-enough-cash modal in CASH mode. Unlike openUnlockModal, it keeps
        /// the current team selection.
        /// </summary>
        public void onConfirmPurchase()
        {
            if (GameDataManager.Instance.PlayerStateData.IsNextTeamSlotAffordable())
            {
                GameDataManager.Instance.PlayerStateData.BuyNextTeamSlot(() =>
                    {
                        updateButtons();
                        unlockPanel.SetActive(false);
                        updateAverage();
                        hideCards();
                    },
                    (Exception ex) =>
                    {
                        ScreenManager.Instance.NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.CASH, true);
                        ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughCashModal);
                    });
            }
            else
            {
                ScreenManager.Instance.NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.CASH, true);
                ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughCashModal);
            }
        }

        /// <summary>
        /// Buys the next slot directly, with no confirmation step. Failure and unaffordable cases
        /// are handled as in onConfirmPurchase.
        /// </summary>
        public void openUnlockModal()
        {
            if (GameDataManager.Instance.PlayerStateData.IsNextTeamSlotAffordable())
            {
                GameDataManager.Instance.PlayerStateData.BuyNextTeamSlot(() =>
                    {
                        SoundManager.Instance.PlaySound("BUY");
                        updateButtons();
                        unlockPanel.SetActive(false);
                        updateAverage();
                        hideCards();
                        (ScreenManager.Instance as TDFScreenManager).refreshUI();
                        // LastUnlockedTeamSlot is the index of the first locked slot (see
                        // changeTeam and ResetTeamsetButtonsHighlight). Minus one is therefore the
                        // highest unlocked slot, the one just bought.
                        changeTeam(GameDataManager.Instance.PlayerStateData.LastUnlockedTeamSlot() - 1);
                        ((TDFScreenManager)ScreenManager.Instance).TeamWidget.FullRefresh();
                    },
                    (Exception ex) =>
                    {
                        ScreenManager.Instance.NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.CASH, true);
                        ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughCashModal);
                    });

            }
            else
            {
                ScreenManager.Instance.NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.CASH, true);
                ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughCashModal);
            }

        }

        /// <summary>
        /// The container is found three parents above the first button, so the hierarchy must keep
        /// that depth. With no buttons yet, only the flag is recorded.
        /// </summary>
        public void ShowTeamSets()
        {
            teamsetsShouldBeHidden = false;
            if (buttonList != null && buttonList.Length > 0)
            {
                buttonList[0].transform.parent.parent.parent.gameObject.SetActive(true);
            }
        }

        public void HideTeamSets()
        {
            teamsetsShouldBeHidden = true;
            if (buttonList != null && buttonList.Length > 0)
            {
                buttonList[0].transform.parent.parent.parent.gameObject.SetActive(false);
            }
        }


        private void initButtons()
        {
            for (int a = 0; a < buttonList.Length; a++)
            {
                // A per-iteration copy, because every lambda would otherwise share the one loop
                // variable and see its final value.
                int captured = a;

                // Labels are 1-based while the captured team index stays 0-based.
                buttonList[a].label.text = (a + 1).ToString();
                buttonList[a].button.onClick.AddListener(() =>
                {
                    SoundManager.Instance.PlaySound("MENU_SELECT");
                    changeTeam(captured);
                });
            }
            // AddListener stacks a new listener on each call; the Built guard in Build keeps this
            // method to one run per instance.
            for (int a = 0; a < cardList.Length; a++)
            {
                int captured = a;
                cardList[a].repleceable = true;
                cardList[a].actionButton.onClick.AddListener(delegate ()
                {
                    SoundManager.Instance.PlaySound("MENU_SELECT");
                    selectCard(captured);
                });
            }

            if (teamsetsShouldBeHidden)
            {
                HideTeamSets();
            }
        }

        /// <summary>
        /// Puts the second cyclist into the slot at currentSelectedID by way of replace.
        /// </summary>
        public void swapCards(CyclistData cyclistData, CyclistData cyclistData2)
        {
            replace(cyclistData2);
        }

        public void replaceCyclistOnSlot(int slotId, CyclistData cyclistData)
        {
            currentSelectedID = slotId;
            replace(cyclistData);
        }

        /// <summary>
        /// Null lists and out-of-range slot ids are ignored.
        /// </summary>
        public void GlowCardOnSlot(int slotId, bool glow = true)
        {
            if (cardList != null && slotId >= 0 && slotId < cardList.Length)
            {
                cardList[slotId].GlowCard(glow);
            }
        }

        /// <summary>
        /// Writes the cyclist into slot currentSelectedID, rebuilds the cards and rating, then
        /// refreshes the other team views.
        /// </summary>
        public void replace(CyclistData cyclistData)
        {
            //If we are in career mode, we need to replace the cyclist in the career state data as well
            CompetitionStateData competitionStateData = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
            if (competitionStateData != null)
            {
                // The competition copy is updated only while a selected competition is in
                // progress, so career races use the new cyclist too.
                if (competitionStateData.IsInProgress)
                {
                    //Now that we're sure we're in Career, we need to replace the cyclist in the competition state data
                    competitionStateData.ReplaceCyclist(currentSelectedID, cyclistData);
                }
            }

            GameDataManager.Instance.PlayerStateData.ReplaceCyclist(GameDataManager.Instance.MultiplayerStateData.SelectedTeamNumber, currentSelectedID, cyclistData);
            updateCardList();

            TriggerFullRefresh();
        }

        /// <summary>
        /// Choosing a card opens the replacement view for that cyclist right away.
        /// </summary>
        internal void setCurrentCyclistSelected(CyclistData cyclistModel)
        {
            currenteSelectedCyclist = cyclistModel;
            ToReplaceCards();
        }
        /// <summary>
        /// Stores the picked cyclist and points the modal's confirm action at changeCards. Nothing
        /// more happens unless the cyclist's id is in the bought list. A non-swap opens the modal
        /// for confirmation; a swap applies at once.
        /// </summary>
        internal void setCyclistToChange(CyclistData cyclistModel, bool swap = false)
        {
            cyclistToChange = cyclistModel;
            ScreenManager.Instance.ChangeCardsModal.confirmCallback = () => changeCards(); 

            if (PlayerInventory.Instance.BoughtCyclistsIds.Contains(cyclistToChange.StaticData.CyclistId))
            {
                ScreenManager.Instance.ChangeCardsModal.setData(cyclistToChange, currenteSelectedCyclist, swap, GameDataManager.Instance.MultiplayerStateData.SelectedTeamNumber);
                if (!swap)
                {
                    SoundManager.Instance.PlaySound("MENU_SELECT");
                    ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.ChangeCardsModal);
                }
                else
                {
                    changeCards();
                }
            }
        }

        /// <summary>
        /// The Swap flag comes from the modal's setData, so it matches the last setCyclistToChange
        /// call.
        /// </summary>
        private void changeCards()
        {
            if (ScreenManager.Instance.ChangeCardsModal.Swap)
            {
                swapCards(currenteSelectedCyclist, cyclistToChange);
            }
            else
            {
                replace(cyclistToChange);
            }

            SoundManager.Instance.PlaySound("REPLACE_CYCLIST");
            // Returns to the team view with animation once the change is applied.
            ToTeamManagment(false);
        }

        /// <summary>
        /// Clears all three view flags before invoking the callback. The content is shown at once
        /// (fade duration 0), and the middle panel slides back to y 0 over 0.5 s, or instantly when
        /// force is set.
        /// </summary>
        public void ToTeamManagment(bool force)
        {
            inReplace = false;
            FlagSelectionOpened = false;
            JerseyShopOpened = false;
            changeEnvironmentCallback?.Invoke(this);
            parentCanvasGroup.DOFade(1, 0);
            if (middlePanel != null)
                middlePanel.transform.DOLocalMoveY(0, force ? 0 : .5f);
            HideReplacePanel(force);
            HideFlagSelectionScreen();
            HideJerseyShopScreen();

            // Clears the replacement list's selection so the next visit starts with no card
            // chosen.
            replacmentController.removeSelectedCard();
        }
        /// <summary>
        /// Hides the other overlays, hides the content instantly, slides the middle panel up 1536
        /// local units and activates the replace panel before refreshing the replacement
        /// controller.
        /// </summary>
        public void ToReplaceCards(ShopFilteringType filter = ShopFilteringType.NONE)
        {
            if (replacmentController == null)
            {
                ((TDFScreenManager)ScreenManager.Instance).ToTeam(0);
                return;
            }

            HideFlagSelectionScreen();
            HideJerseyShopScreen();

            replacmentController.ResetCurrentSideScroll();
            parentCanvasGroup.DOFade(0, 0);
            if (middlePanel != null)
                middlePanel.transform.DOLocalMoveY(1536, .5f);
            replacePanel.gameObject.SetActive(true);

            replacmentController.Update();
            // Any filter other than NONE logs an error, clears the selected cyclist and switches
            // the list to training mode. NONE loads the selected team's candidates, with the
            // career flag.
            if (filter != ShopFilteringType.NONE)
            {
                Debug.LogError("TeamController::ToReplaceCards - Training not supported like that anymore!");
                currenteSelectedCyclist = null;
                replacmentController.setCardsToTrainingMode(true);

            }
            else
            {
                replacmentController.setCardsToTrainingMode(false);
                replacmentController.setCurrentTeam(GameDataManager.Instance.MultiplayerStateData.SelectedTeamNumber, isForCareer);
            }

            // inReplace is set before the callback so listeners see the replace view as open.
            inReplace = true;
            changeEnvironmentCallback?.Invoke(this);
        }

        /// <summary>
        /// Deactivates only a panel that is active in the hierarchy.
        /// </summary>
        void HideReplacePanel(bool force)
        {
            if (replacePanel != null && replacePanel.gameObject.activeInHierarchy)
                replacePanel.gameObject.SetActive(false);
        }

        void HideFlagSelectionScreen()
        {
            if (flagSelectionScreenRectTransform != null && flagSelectionScreenRectTransform.gameObject.activeInHierarchy)
                flagSelectionScreenRectTransform.gameObject.SetActive(false);
        }

        void HideJerseyShopScreen()
        {
            if (jerseyShopRectTransform != null && jerseyShopRectTransform.gameObject.activeInHierarchy)
                jerseyShopRectTransform.gameObject.SetActive(false);
        }

        /// <summary>
        /// Uses the same hide-and-slide as the replace view and closes the jersey shop so only one
        /// overlay is open. inReplace is not changed here.
        /// </summary>
        public void ToFlagSelection()
        {
            parentCanvasGroup.DOFade(0, 0);
            if (middlePanel != null)
                middlePanel.transform.DOLocalMoveY(1536, .5f);
            if (flagSelectionScreenRectTransform != null)
                flagSelectionScreenRectTransform.gameObject.SetActive(true);

            HideJerseyShopScreen();

            FlagSelectionOpened = true;
            changeEnvironmentCallback?.Invoke(this);
        }

        public void ToJerseyShop()
        {
            parentCanvasGroup.DOFade(0, 0);
            if (middlePanel != null)
                middlePanel.transform.DOLocalMoveY(1536, .5f);
            if (jerseyShopRectTransform != null)
                jerseyShopRectTransform.gameObject.SetActive(true);

            HideFlagSelectionScreen();

            JerseyShopOpened = true;
            changeEnvironmentCallback?.Invoke(this);
        }

        /// <summary>
        /// The nationality string is the sprite name inside the "flagssmall-gfx" group.
        /// </summary>
        public void ChangeFlagButton(string nationality)
        {
            if (currentNationalityFlag != null)
            {
                SpriteLoader.LoadSprite(currentNationalityFlag, "flagssmall-gfx", nationality);
            }
        }

        /// <summary>
        /// The jersey sprite name is the jersey's JerseyDataId as text, loaded from the
        /// "teamjerseys-gfx" group.
        /// </summary>
        public void ChangeJerseyButton(JerseyStaticData jerseyData)
        {
            if (currentJersey != null)
            {
                currentJersey.sprite = loaderSprite;
                SpriteLoader.LoadSprite(currentJersey, "teamjerseys-gfx", jerseyData.JerseyDataId.ToString());
            }
        }

        /// <summary>
        /// id indexes GetCurrentCyclists, so it must be below that list's count.
        /// </summary>
        protected void selectCard(int id)
        {
            if (blockListeners)
                return;

            currentSelectedID = id;
            setCurrentCyclistSelected(GetCurrentCyclists()[id]);
        }


        /// <summary>
        /// Hides both price buttons, then shows one for the next slot: hard currency when its price
        /// is above 0, otherwise soft currency if that button exists. Button lock states are then
        /// reset and the selected team highlighted.
        /// </summary>
        private void updateButtons()
        {
            if (buttonSoft != null)
                buttonSoft.SetActive(false);


            buttonHard.SetActive(false);
            if (reachLevelLabel != null)
            {
                // Displays the needed level plus one; for example, a stored value of 9 shows "10".
                reachLevelLabel.text = (GameDataManager.Instance.LevelStaticData.GetPlayerLevelNeededToUnlockTeamSlot(GameDataManager.Instance.PlayerStateData.LastUnlockedTeamSlot()) + 1).ToString();
            }
            if (reachLevelLabelSimplified != null)
            {
                // Replaces the "{1}" placeholder of the localized text with the level wrapped in a
                // rich-text color tag.
                reachLevelLabelSimplified.text = LocalizationManager.Instance.GetLocalizedString("ID_XP_LEVEL_REQUIRED").Replace("{1}", "<color=#FFCE4CFF>" + (GameDataManager.Instance.LevelStaticData.GetPlayerLevelNeededToUnlockTeamSlot(GameDataManager.Instance.PlayerStateData.LastUnlockedTeamSlot()) + 1).ToString() + "</color>");
            }
            if (GameDataManager.Instance.LevelStaticData.GetHardCurrencyNeededToUnlockTeamSlot(GameDataManager.Instance.PlayerStateData.LastUnlockedTeamSlot()) > 0)
            {
                unlockPriceLabel.text = GameDataManager.Instance.LevelStaticData.GetHardCurrencyNeededToUnlockTeamSlot(GameDataManager.Instance.PlayerStateData.LastUnlockedTeamSlot()).ToString();

                buttonHard.SetActive(true);
            }
            else if (buttonSoft != null)
            {
                unlockSoftPriceLabel.text = GameDataManager.Instance.LevelStaticData.GetSoftCurrencyNeededToUnlockTeamSlot(GameDataManager.Instance.PlayerStateData.LastUnlockedTeamSlot()).ToString();

                buttonSoft.SetActive(true);
            }

            ResetTeamsetButtonsHighlight();
            // Highlights only when the selected number has a button, so an out-of-range selection
            // leaves every button unhighlighted.
            if (buttonList != null && buttonList.Length > GameDataManager.Instance.MultiplayerStateData.SelectedTeamNumber)
            {
                buttonList[GameDataManager.Instance.MultiplayerStateData.SelectedTeamNumber].toHighlight();
                if (firstButtonUpdate)
                    firstButtonUpdate = false;
            }

            // Hide team sets if already hidden
            if (teamsetsShouldBeHidden)
            {
                HideTeamSets();
            }
        }

        /// <summary>
        /// Sets each button's state by comparing its index with LastUnlockedTeamSlot. For example,
        /// with five buttons and a value of 2, buttons 0 and 1 are normal, 2 can be unlocked, and 3
        /// and 4 are locked.
        /// </summary>
        public void ResetTeamsetButtonsHighlight()
        {
            // This resetting needs to be done when going back from the replace cyclist screen
            if (buttonList != null)
            {
                for (int a = 0; a < buttonList.Length; a++)
                {
                    if (a > GameDataManager.Instance.PlayerStateData.LastUnlockedTeamSlot())
                    {
                        buttonList[a].toLock();
                    }
                    else if (a == GameDataManager.Instance.PlayerStateData.LastUnlockedTeamSlot())
                    {
                        buttonList[a].toPossibleUnlock();
                    }
                    else
                    {
                        buttonList[a].toNormal();
                    }
                }
            }
        }

        private void changeTeam(int team, bool fromRefresh = false)
        {
            // A blocked call does nothing at all, not even changeTeamSetCallback.
            if (blockListeners)
            {
                return;
            }

            changeTeamSetCallback?.Invoke();

            // The number is stored before updateButtons so that the highlight follows the new
            // team.
            GameDataManager.Instance.MultiplayerStateData.SelectedTeamNumber = team;
            updateButtons();

            // Slots at or above LastUnlockedTeamSlot are locked. Their cards fade out over 0.2 s,
            // the list and rating are hidden, and the unlock panel slides in from 15 units above
            // its place.
            if (team >= GameDataManager.Instance.PlayerStateData.LastUnlockedTeamSlot())
            {
                for (int a = 0; a < cardList.Length; a++)
                {
                    cardList[a].DOKill(true);
                    cardList[a].canvasGroup.DOKill();
                    cardList[a].canvasGroup.DOFade(0, .2f);
                }
                teamRatingPanel.gameObject.SetActive(false);
                teamListPanel.gameObject.SetActive(false);
                unlockPanel.SetActive(true);

                var rt = unlockPanel.GetComponent<RectTransform>();
                Vector2 pos = rt.localPosition;
                pos.y += 15;
                // With From, the tween starts at the raised position and ends at the panel's
                // current position.
                rt.DOLocalMove(pos, .4f).From().SetEase(Ease.OutBack).SetEase(Ease.OutBack);
            }
            else
            {
                // Event: selected team switched from TeamScreen
                if (isForCareer)
                {
                    CompetitionStateData competitionStateData = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
                    // Copies the new team's cyclists into the in-progress competition one slot at
                    // a time. The bounds check keeps the TeamDataList index valid.
                    if (competitionStateData != null
                       && competitionStateData.IsInProgress
                       && GameDataManager.Instance.PlayerStateData.TeamDataList != null
                       && GameDataManager.Instance.MultiplayerStateData.SelectedTeamNumber >= 0
                       && GameDataManager.Instance.MultiplayerStateData.SelectedTeamNumber < GameDataManager.Instance.PlayerStateData.TeamDataList.Count)
                    {
                        var newTeamCyclists = GameDataManager.Instance.PlayerStateData.TeamDataList[GameDataManager.Instance.MultiplayerStateData.SelectedTeamNumber];

                        for (int i = 0; i < newTeamCyclists.Cyclists.Count; i++)
                        {
                            var cyclist = newTeamCyclists.Cyclists[i];
                            competitionStateData.ReplaceCyclist(i, cyclist);
                        }
                    }
                }
                unlockPanel.SetActive(false);
                // updateCardList calls updateAverage again, but the label then already matches, so
                // the meter animation is not restarted.
                updateAverage();
                hideCards();
                updateCardList();

                // FullRefresh passes fromRefresh as true, so a refresh does not trigger another
                // one.
                if (!fromRefresh)
                    TriggerFullRefresh();
            }
        }

        /// <summary>
        /// Full refresh of anything affected by team change
        /// </summary>
        public void TriggerFullRefresh()
        {
            // Career screens refresh the team widget. Otherwise the stage screen's team controller
            // runs FullRefresh, which re-runs changeTeam with fromRefresh set.
            if (isForCareer)
            {
                ((TDFScreenManager)ScreenManager.Instance).TeamWidget.FullRefresh();
            }
            else
            {
                ((ScreenManager.Instance as TDFScreenManager).StageScreen as StagesScreen).teamController.FullRefresh();
            }
        }

        /// <summary>
        /// Re-applies the current selection without triggering another full refresh.
        /// </summary>
        public void FullRefresh()
        {
            changeTeam(GameDataManager.Instance.MultiplayerStateData.SelectedTeamNumber, true);
        }

        private void updateAverage()
        {
            if (teamRatingPanel != null)
                teamRatingPanel.gameObject.SetActive(true);

            if (teamRatingPanel != null && averageFill != null && averageLabel != null)
            {
                teamRatingPanel.gameObject.SetActive(true);

                // The mean of the overall values: 78, 80, 82, 75 and 79 sum to 394, giving 78.8.
                // The label shows "78" and the fill target is 78.8 divided by the maximum rating,
                // capped at 1. An empty team gives 0.
                float average = 0;
                List<CyclistData> cyclists = GetCurrentCyclists();
                for (int i = 0; i < cyclists.Count; i++)
                {
                    average += cyclists[i].GetOverallValue();
                }
                if (cyclists.Count > 0)
                {
                    average /= cyclists.Count;
                }

                string averageStr = Mathf.FloorToInt(average).ToString();
                // The meter restarts only when the shown whole number changes. The fill drops to 0
                // and Update grows it after a 1 s wait, while the panel fades in over 1 s after a
                // 0.5 s delay.
                if (averageLabel.text != averageStr)
                {
                    //After team overall changes, first set meter to 0 orange, then grow it in Update().
                    //animationTimer is used in Update().
                    //averageFillanchorMaxTarget is value of meter at the end of animation.

                    averageLabel.text = averageStr;
                    averageFillanchorMaxTarget = average / SimpleBalanceData.MAX_CYCLIST_SKILL_RATING;
                    if (averageFillanchorMaxTarget > 1f)
                    {
                        averageFillanchorMaxTarget = 1f;
                    }
                    animationTimer = 2f;
                    averageFill.anchorMax = new Vector2(0f, 1);
                    averageFill.anchoredPosition = Vector2.zero;
                    defaultRatingSet = false;

                    averageCanvasGroup.alpha = 0;

                    averageCanvasGroup.DOFade(1, 1f).SetDelay(0.5f);
                }
            }

            // Called even when the rating panel or its parts are missing.
            RefreshCompatibilityBar();
        }

        /// <summary>
        /// Hook for subclasses; it does nothing here.
        /// </summary>
        public virtual void RefreshCompatibilityBar()
        {
        }

        /// <summary>
        /// With no id, cards fade out over 0.2 s, card a starting 0.04*a s later. The last card's
        /// completion calls showCards to fade them back in, so an empty cardList is never re-shown.
        /// With an id, only that card fades back in after 0.5 s.
        /// </summary>
        void hideCards(int id = -1)
        {
            if (id < 0)
            {
                for (int a = 0; a < cardList.Length; a++)
                {
                    if (a == cardList.Length - 1)
                    {
                        cardList[a].canvasGroup.DOFade(0, .2f).SetDelay(.04f * a).OnComplete(completeHideCards);
                    }
                    else
                    {
                        cardList[a].canvasGroup.DOFade(0, .2f).SetDelay(.04f * a);
                    }
                }
            }
            else
            {
                cardList[id].canvasGroup.alpha = 0;
                cardList[id].canvasGroup.DOFade(1, .2f).SetDelay(.5f);
            }
        }

        /// <summary>
        /// Refreshes each card view without changing which cyclist it shows.
        /// </summary>
        internal virtual void updateCards()
        {
            for (int a = 0; a < cardList.Length; a++)
            {
                cardList[a].update();
            }
        }

        /// <summary>
        /// During a career, returns the selected competition's player team when there is one.
        /// Otherwise returns the selected team set from player data, so the selected number must be
        /// a valid TeamDataList index.
        /// </summary>
        public List<CyclistData> GetCurrentCyclists()
        {
            if (isForCareer)
            {
                CompetitionStateData competitionStateData = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
                if (competitionStateData != null && competitionStateData.PlayerTeam != null)
                    return competitionStateData.PlayerTeam.Cyclists;
            }
            return GameDataManager.Instance.PlayerStateData.TeamDataList[GameDataManager.Instance.MultiplayerStateData.SelectedTeamNumber].Cyclists;
        }

        void completeHideCards()
        {
            showCards();
        }

        /// <summary>
        /// Cyclists beyond the number of cards are skipped. A card fades back in only when it is
        /// about to show a different cyclist object (reference comparison).
        /// </summary>
        private void updateCardList()
        {
            updateAverage();
            List<CyclistData> team = GetCurrentCyclists();
            if (team != null && cardList != null)
            {
                for (int a = 0; a < team.Count; a++)
                {
                    if (cardList.Length > a)
                    {
                        if (cardList[a].cyclistModel != team[a])
                        {
                            hideCards(a);
                        }
                        cardList[a].buildCard(team[a], true);
                        if (isForCareer)
                        {
                            cardList[a].HideAllStates();
                            cardList[a].ShowEnergy();
                            // Career cards show energy as a fraction of the maximum instead of
                            // their usual states.
                            cardList[a].UpdateEnergy(team[a].Energy / Globals.CYCLIST_MAX_ENERGY);
                        }
                        if (isBusyMode)
                        {
                            cardList[a].ShowBusy();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds and fades in a card for each cyclist, card a starting 0.06*a s later. The team
        /// must not have more cyclists than cardList has cards. Only the card at the last cardList
        /// index gets the completion callback.
        /// </summary>
        void showCards()
        {
            teamListPanel.gameObject.SetActive(true);
            for (int a = 0; a < GetCurrentCyclists().Count; a++)
            {
                cardList[a].buildCard(GetCurrentCyclists()[a], true);
                if (isForCareer)
                {
                    cardList[a].HideAllStates();
                    cardList[a].ShowEnergy();
                    cardList[a].UpdateEnergy(GetCurrentCyclists()[a].Energy / Globals.CYCLIST_MAX_ENERGY);
                }
                if (isBusyMode)
                {
                    cardList[a].ShowBusy();
                }
                if (a == cardList.Length - 1)
                {
                    cardList[a].canvasGroup.DOFade(1, .2f).SetDelay(.06f * a).OnComplete(completeShowCards);
                }
                else
                {
                    cardList[a].canvasGroup.DOFade(1, .2f).SetDelay(.06f * a);
                }
            }
        }
        /// <summary>
        /// Completion target for showCards; it does nothing.
        /// </summary>
        void completeShowCards()
        {

        }

        /// <summary>
        /// Uses index Length/2, so five cards give index 2. With no cards, the width stays 0 and
        /// Vector3.zero is returned.
        /// </summary>
        public Vector3 GetPositionOfMiddleCard(out float widthOfRectangle)
        {
            widthOfRectangle = 0;
            if (cardList != null && cardList.Length > 0)
            {
                return cardList[cardList.Length / 2].GetCardPosition(out widthOfRectangle);
            }
            else return Vector3.zero;
        }

        /// <summary>
        /// Opens the name-change screen only while the name has not been changed yet.
        /// </summary>
        public void TeamNameTapped()
        {
            if (!PlayerProfile.Instance.WasNameChanged())
                ((TDFScreenManager)ScreenManager.Instance).GoToTeamNameChangeScreen();
        }

        /// <summary>
        /// Hides every card instantly, unlike the animated private hideCards.
        /// </summary>
        public void HideCards()
        {
            for (int a = 0; a < cardList.Length; a++)
            {
                cardList[a].canvasGroup.alpha = 0;
            }
        }

        /// <summary>
        /// Resets the cards to transparent and fades each in over 0.6 s, card a starting 0.1*a s
        /// later; five cards finish at 1.0 s. DOKill(true) completes tweens targeting the card view
        /// before the new fade starts.
        /// </summary>
        public void Animate()
        {
            for (int a = 0; a < cardList.Length; a++)
            {
                cardList[a].canvasGroup.alpha = 0;
                cardList[a].DOKill(true);
                cardList[a].canvasGroup.DOFade(1, .6f).SetDelay(.1f * a);
            }
        }
    }
