/*
 * Screen navigator that holds the current and previous screen, prepares child screens and
 * interactive elements at startup, and runs changes by transitioning the current screen out toward
 * a target. A direct change records prevScreen, calls TransitionOut with the target, notifies the
 * leave and enter observers, then swaps currentScreen. When the current screen has a transition
 * screen, the target is instead handed to that screen's Change. The static Instance is set in
 * Awake and cleared in OnDestroy. The modal properties fetch popups from ModalManager on demand
 * and cache them.
 */
using Selrolor.TdF;
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Selrolor.FenvaLin;

public class ScreenManager : MonoBehaviour {

	//==================
	// SINGLETON
	//==================
	public static ScreenManager Instance;

	//==================
	// PROPERTIES)
	//==================

	public string label;

	//==================
	// SCREEN ELEMENTS
	//==================

	public AbstractScreen[] screenList;
	/// <summary>
	/// If left empty in the inspector, Start fills this with the InteractiveElement components
	/// found under this object.
	/// </summary>
	public InteractiveElement[] interactiveElementsList;

	/// <summary>
	/// Start needs this assigned, because it calls TransitionIn or Enable on it without a null
	/// check.
	/// </summary>
	public AbstractScreen currentScreen;
	/// <summary>
	/// Set to the screen being left before each direct change, or by AbstractScreen.Change through
	/// setPrevScreen. PrevScreen navigates back to it.
	/// </summary>
	public AbstractScreen prevScreen;
	/// <summary>
	/// Holds the target only between TransitionOut and the swap of currentScreen.
	/// </summary>
	private AbstractScreen nextScreen;

	//==================
	// TRANSITION ELEMENTS
	//==================

	public Transform elementsContainer;

	//==================
	// OTHER STUFF
	//==================

	[HideInInspector]
	public bool startTransition = true;

	private bool lateUpdate = false;

	/// <summary>
	/// Set only by the element overload of OpenInteractiveElement and cleared by
	/// CloseInteractiveElement. The label overload leaves it unchanged.
	/// </summary>
	public bool ElementEnabled;
	public InteractiveElement CurrentElement;

	public GameObject LoadingScreen;

	//Modals
	private GenericConfirmationPopup _ConfirmModal;
	/// <summary>
	/// Every modal property follows this pattern. On a read where the cache is null and
	/// ModalManager exists, it fetches the modal by its string key and caches it. While
	/// ModalManager.Instance is null it returns null and tries again on the next read. A destroyed
	/// Unity object compares equal to null, so it would be fetched again.
	/// </summary>
	public GenericConfirmationPopup ConfirmModal {
		get {
			if (_ConfirmModal == null && ModalManager.Instance != null)
			{
				_ConfirmModal = ModalManager.Instance.GetModal<GenericConfirmationPopup>("GenericConfirmModal");
			}
			return _ConfirmModal;
		}
	}

	private SellRiderConfirmationPopup _SellRiderConfirmationPopup;
	public SellRiderConfirmationPopup SellRiderConfirmationPopup {
		get {
			if (_SellRiderConfirmationPopup == null && ModalManager.Instance != null)
			{
				_SellRiderConfirmationPopup = ModalManager.Instance.GetModal<SellRiderConfirmationPopup>("SellRiderConfirmationPopupModal");
			}
			return _SellRiderConfirmationPopup;
		}
	}

	private GenericInformationPopup _InfoModal;
	public GenericInformationPopup InfoModal {
		get {
			if (_InfoModal == null && ModalManager.Instance != null)
			{
				_InfoModal = ModalManager.Instance.GetModal<GenericInformationPopup>("GenericInformationPopupModal");
			}
			return _InfoModal;
		}
	}

	private SpecialEventCyclistRewardInfoModal _SpecialEventCyclistRewardInfoModal;
	public SpecialEventCyclistRewardInfoModal SpecialEventCyclistRewardInfoModal {
		get {
			if (_SpecialEventCyclistRewardInfoModal == null && ModalManager.Instance != null)
			{
				_SpecialEventCyclistRewardInfoModal = ModalManager.Instance.GetModal<SpecialEventCyclistRewardInfoModal>("SpecialEventCyclistRewardInfoModal");
			}
			return _SpecialEventCyclistRewardInfoModal;
		}
	}

	private TutorialResultsPopup _TutorialResults;
	public TutorialResultsPopup TutorialResults {
		get {
			if (_TutorialResults == null && ModalManager.Instance != null)
			{
				_TutorialResults = ModalManager.Instance.GetModal<TutorialResultsPopup>("TutorialResultsPopupModal");
			}
			return _TutorialResults;
		}
	}

	private BikePartsEventClaimPopup _BikePartsEventClaimPopup;
	public BikePartsEventClaimPopup BikePartsEventClaimPopup {
		get {
			if (_BikePartsEventClaimPopup == null && ModalManager.Instance != null)
			{
				_BikePartsEventClaimPopup = ModalManager.Instance.GetModal<BikePartsEventClaimPopup>("BikePartsEventClaimModal");
			}
			return _BikePartsEventClaimPopup;
		}
	}

	private PackOpenModalController _PackOpenModal;
	public PackOpenModalController PackOpenModal {
		get {
			if (_PackOpenModal == null && ModalManager.Instance != null)
			{
				_PackOpenModal = ModalManager.Instance.GetModal<PackOpenModalController>("PackOpenModal");
			}
			return _PackOpenModal;
		}
	}

	private ConsentPopup _ConsentPopup;

	public ConsentPopup ConsentPopup {
		get {
			if (_ConsentPopup == null && ModalManager.Instance != null)
			{
				_ConsentPopup = ModalManager.Instance.GetModal<ConsentPopup>("FacebookConsentPopupModal");
			}
			return _ConsentPopup;
		}
	}

	private ClaimDailyRewardModal _DailyRewardModal;
	public ClaimDailyRewardModal DailyRewardModal {
		get {
			if (_DailyRewardModal == null && ModalManager.Instance != null)
			{
				_DailyRewardModal = ModalManager.Instance.GetModal<ClaimDailyRewardModal>("ClaimDailyRewardModal");
			}
			return _DailyRewardModal;
		}
	}
	
	private ChangeCardsModalController _ChangeCardsModal;
	public ChangeCardsModalController ChangeCardsModal {
		get {
			if (_ChangeCardsModal == null && ModalManager.Instance != null)
			{
				_ChangeCardsModal = ModalManager.Instance.GetModal<ChangeCardsModalController>("ChangeCardsModal");
			}
			return _ChangeCardsModal;
		}
	}

	private SeasonOverModal _SeasonOverModal;
	public SeasonOverModal SeasonOverModal {
		get {
			if (_SeasonOverModal == null && ModalManager.Instance != null)
			{
				_SeasonOverModal = ModalManager.Instance.GetModal<SeasonOverModal>("SeasonOverModal");
			}
			return _SeasonOverModal;
		}
	}

	private NotEnoughCashModalController _NotEnoughCashModal;
	public NotEnoughCashModalController NotEnoughCashModal {
		get {
			if (_NotEnoughCashModal == null && ModalManager.Instance != null)
			{
				_NotEnoughCashModal = ModalManager.Instance.GetModal<NotEnoughCashModalController>("NotEnoughCashModal");
			}
			return _NotEnoughCashModal;
		}
	}

	private NotEnoughStaminaModalController _NotEnoughStaminaModal;
	public NotEnoughStaminaModalController NotEnoughStaminaModal {
		get {
			if (_NotEnoughStaminaModal == null && ModalManager.Instance != null)
			{
				_NotEnoughStaminaModal = ModalManager.Instance.GetModal<NotEnoughStaminaModalController>("NotEnoughStaminaModal");
			}
			return _NotEnoughStaminaModal;
		}
	}

	private StaminaOfferModalController _StaminaOfferModal;
	public StaminaOfferModalController StaminaOfferModal {
		get {
			if (_StaminaOfferModal == null && ModalManager.Instance != null)
			{
				_StaminaOfferModal = ModalManager.Instance.GetModal<StaminaOfferModalController>("StaminaOfferModal");
			}
			return _StaminaOfferModal;
		}
	}

	private HeadToHeadScoutingModal _HeadToHeadScoutingModal;
	public HeadToHeadScoutingModal HeadToHeadScoutingModal {
		get {
			if (_HeadToHeadScoutingModal == null && ModalManager.Instance != null)
			{
				_HeadToHeadScoutingModal = ModalManager.Instance.GetModal<HeadToHeadScoutingModal>("HeadToHeadScoutingModal");
			}
			return _HeadToHeadScoutingModal;
		}
	}

	private ResultPopup _ResultPopup;
	public ResultPopup ResultPopup {
		get {
			if (_ResultPopup == null && ModalManager.Instance != null)
			{
				_ResultPopup = ModalManager.Instance.GetModal<ResultPopup>("ResultPopupModal");
			}
			return _ResultPopup;
		}
	}

	private CareerResultsPopup _CareerResultsPopup;
	public CareerResultsPopup CareerResultsPopup {
		get {
			if (_CareerResultsPopup == null && ModalManager.Instance != null)
			{
				_CareerResultsPopup = ModalManager.Instance.GetModal<CareerResultsPopup>("CareerResultsPopupModal");
			}
			return _CareerResultsPopup;
		}
	}

	private ClanEventResultsPopup _ClanEventResultsPopup;
	public ClanEventResultsPopup ClanEventResultsPopup {
		get {
			if (_ClanEventResultsPopup == null && ModalManager.Instance != null)
			{
				_ClanEventResultsPopup = ModalManager.Instance.GetModal<ClanEventResultsPopup>("ClanEventResultsPopupModal");
			}
			return _ClanEventResultsPopup;
		}
	}

    private NewEventStartedInfoModal _NewEventStartedInfoModal;
    public NewEventStartedInfoModal NewEventStartedInfoModal
    {
        get
        {
            if (_NewEventStartedInfoModal == null && ModalManager.Instance != null)
            {
                _NewEventStartedInfoModal = ModalManager.Instance.GetModal<NewEventStartedInfoModal>("NewEventStartedInfoModal");
            }

            return _NewEventStartedInfoModal;
        }
    }

	private NotEnoughUpgradeSlotsPopup _NotEnoughUpgradeSlotsPopup;
	public NotEnoughUpgradeSlotsPopup NotEnoughUpgradeSlotsPopup {
		get {
			if (_NotEnoughUpgradeSlotsPopup == null && ModalManager.Instance != null)
			{
				_NotEnoughUpgradeSlotsPopup = ModalManager.Instance.GetModal<NotEnoughUpgradeSlotsPopup>("NotEnoughSlotsInfoPopupModal");
			}
			return _NotEnoughUpgradeSlotsPopup;
		}
	}

	private PlayerProfileModal _PlayerProfileModal;
	public PlayerProfileModal PlayerProfileModal {
		get {
			if (_PlayerProfileModal == null && ModalManager.Instance != null)
			{
				_PlayerProfileModal = ModalManager.Instance.GetModal<PlayerProfileModal>("PlayerProfileModal");
			}
			return _PlayerProfileModal;
		}
	}

	private BikePartsReceivedInfoPopup _BikePartsReceivedInfoPopup;
	public BikePartsReceivedInfoPopup BikePartsReceivedInfoPopup {
		get {
			if (_BikePartsReceivedInfoPopup == null && ModalManager.Instance != null)
			{
				_BikePartsReceivedInfoPopup = ModalManager.Instance.GetModal<BikePartsReceivedInfoPopup>("BikePartsReceivedInfoPopupModal");
			}
			return _BikePartsReceivedInfoPopup;
		}
	}

	private BuyShopPackModalController _BuyShopPackModal;
	public BuyShopPackModalController BuyShopPackModal {
		get {
			if (_BuyShopPackModal == null && ModalManager.Instance != null)
			{
				_BuyShopPackModal = ModalManager.Instance.GetModal<BuyShopPackModalController>("BuyShopPackModal");
			}
			return _BuyShopPackModal;
		}
	}

	private CombinedPromotionPopup _CombinedPromotionPopup;
	public CombinedPromotionPopup CombinedPromotionPopup {
		get {
			if (_CombinedPromotionPopup == null && ModalManager.Instance != null)
			{
				_CombinedPromotionPopup = ModalManager.Instance.GetModal<CombinedPromotionPopup>("CombinedPromotionPopupModal");
			}
			return _CombinedPromotionPopup;
		}
	}

	/// <summary>
	/// This cache field uses a lowercase name, but the property works the same way as the others.
	/// </summary>
	private UpgradePopup upgradePopup;

	public UpgradePopup UpgradePopup {
		get {
			if (upgradePopup == null && ModalManager.Instance != null)
			{
				upgradePopup = ModalManager.Instance.GetModal<UpgradePopup>("UpgradePopupModal");
			}
			return upgradePopup;
		}
	}

	private BuyBoosterPopup _BuyBoosterPopup;
	public BuyBoosterPopup BuyBoosterPopup {
		get {
			if (_BuyBoosterPopup == null && ModalManager.Instance != null)
			{
				_BuyBoosterPopup = ModalManager.Instance.GetModal<BuyBoosterPopup>("BuyBoosterPopupModal");
			}
			return _BuyBoosterPopup;
		}
	}

	private ClanRewardForIAPPopup _ClanRewardForIAPPopup;
	public ClanRewardForIAPPopup ClanRewardForIAPPopup {
		get {
			if (_ClanRewardForIAPPopup == null && ModalManager.Instance != null)
			{
				_ClanRewardForIAPPopup = ModalManager.Instance.GetModal<ClanRewardForIAPPopup>("ClanRewardForIAPPopupModal");
			}
			return _ClanRewardForIAPPopup;
		}
	}

    private CareerStageRecommendationsPopup _CareerStageRecommendationsPopup;
    public CareerStageRecommendationsPopup CareerStageRecommendationsPopup
    {
        get
        {
            if (_CareerStageRecommendationsPopup == null && ModalManager.Instance != null)
            {
                _CareerStageRecommendationsPopup = ModalManager.Instance.GetModal<CareerStageRecommendationsPopup>("CareerStageRecommendationsPopupModal");
            }
            return _CareerStageRecommendationsPopup;
        }
    }

	//==================
	// METHODS
	//==================

	public virtual void Awake () {
		//------------------

		Instance = this;
	}

	/// <summary>
	/// Clears the static reference so code checking ScreenManager.Instance finds no manager once
	/// this one is destroyed.
	/// </summary>
	public virtual void OnDestroy() {
		Instance = null;
	}
	// Use this for initialization
	public virtual void Start () {

		// Activates the starting screen up front. The loop below builds it and enables it again.
		if (currentScreen != null) {
			currentScreen.gameObject.SetActive (true);
			currentScreen.enabled = true;
			currentScreen.Enable ();
		}

		if(elementsContainer != null)
		{
			// Moves the elements container to the world origin.
			elementsContainer.position = Vector2.zero;
		}

		//=============
		// INIT SCREENS
		//=============
		//------------------
		//:: has manual definition, can have some with specific values
		//------------------
		if (screenList == null || screenList.Length <= 0) {
			// GetComponentsInChildren without includeInactive skips inactive GameObjects, so
			// screens that start inactive in the scene are not collected here.
			screenList = (AbstractScreen[]) this.GetComponentsInChildren (typeof(AbstractScreen));
		}

		//------------------
		//:: build and disable
		foreach (AbstractScreen screen in screenList) {
			if(screen != null){

				// Screens with a CanvasGroup are reset to full alpha. FadeScreen's TransitionIn
				// sets alpha back to 0 before fading in.
				CanvasGroup renderer = screen.GetComponent<CanvasGroup>();
				if(renderer != null)
				{
					renderer.alpha = 1;
				}

				// Each listed screen gets this manager first, so its Change and startTransitionIn
				// calls reach it.
				screen.setScreenManager(this);

				// Only the starting screen is built here. The others are built by Change when they
				// are first targeted.
				if(currentScreen == screen)
				{
					screen.Build();
					screen.Enable();
				}else
				{
					screen.Disable();
				}
			}
		}


		//-------------------
		//:: ensure transition screens are disabled!!
		TransitionScreen[] transitions = (TransitionScreen[]) this.GetComponentsInChildren(typeof(TransitionScreen));
		// Every TransitionScreen found under this object is disabled, whether or not it is in
		// screenList.
		if(transitions.Length > 0){
			foreach(TransitionScreen transition in transitions){
				transition.Disable ();
			}
		}


		// startTransition defaults to true, so the starting screen animates in unless the flag is
		// cleared.
		if(startTransition){
			currentScreen.TransitionIn ();
		}else{
			currentScreen.Enable();
		}

		// prevScreen starts equal to currentScreen, so PrevScreen before any change targets the
		// screen already shown.
		prevScreen = currentScreen;
		if (interactiveElementsList == null || interactiveElementsList.Length <= 0) {
			interactiveElementsList = (InteractiveElement[]) this.GetComponentsInChildren (typeof(InteractiveElement));
		}

		// Each element is built and hidden now, so opening it later only needs Enable and Open.
		if (interactiveElementsList.Length > 0) {
			foreach (InteractiveElement item in interactiveElementsList) {
				item.Build();
				item.Disable ();	
			}
		}
	}

	internal void CloseInteractiveElement() {
		ElementEnabled = false;
	}

	/// <summary>
	/// Hands the element this manager before opening it, then records it as the open element.
	/// </summary>
	public virtual void OpenInteractiveElement(InteractiveElement element){
			if (element != null) {

				element.ScreenManager = this;
				element.Enable();
				element.Open ();
				ElementEnabled = true;
				CurrentElement = element;
			}
	}

	public virtual void OpenInteractiveElement(string label){
		// Looks the element up by GameObject name. Unlike the other overload, it does not set the
		// element's ScreenManager, ElementEnabled or CurrentElement.
		UIManager.IInteractiveElement element = getElement (label);
		element.Enable ();
		element.Open ();
	}

	public virtual void setPrevScreen(AbstractScreen _prevScreen){
		prevScreen = _prevScreen;
	}

	public virtual AbstractScreen getPrevScreen(){
		return prevScreen;
	}

	public virtual void PrevScreen(){
		// The Unity object test is false for null and for destroyed screens. Change then
		// overwrites prevScreen with the screen being left, so calling this twice toggles between
		// two screens.
		if(prevScreen){
			Change (prevScreen);
		}
	}

	/// <summary>
	/// The current screen picks its own back target. If it returns itself, nothing happens.
	/// </summary>
	public virtual void CustomPrevScreen(){
		AbstractScreen screen = currentScreen.CustomPrevScreen();
		if (screen == currentScreen) {
			// It is recommended to overwrite the CustomPrevScreen method on the currentScreen
			return;
		}

		// A back step to the clan screen goes through the top UI's burger-menu handler instead of
		// a direct Change.
		if (screen == (this as TDFScreenManager).ClanScreen)
		{
			(this as TDFScreenManager).topUI.BurgerMenuItemTapped((int)BurgerMenuItem.Clan);
		}
		else
		{
			// Asks the current screen for its back target a second time and changes to that
			// result.
			Change(currentScreen.CustomPrevScreen());
		}
	}

	/// <summary>
	/// Linear search by GameObject name. It returns the first match, or null when no element has
	/// that name.
	/// </summary>
	public virtual UIManager.IInteractiveElement getElement(string label){
		foreach(InteractiveElement item in interactiveElementsList){
			if(item.name == label){
				return item;
			}
		}

		return null;
	}

	/// <summary>
	/// Same name lookup over screenList, returning null when no screen matches.
	/// </summary>
	public virtual AbstractScreen getScreen(string label){
		foreach(AbstractScreen screen in screenList){
			if(screen.name == label){
				return screen;
			}
		}
		
		return null;
	}

	/// <summary>
	/// Matches screens by GameObject name. Unlike the object overloads, it never goes through a
	/// transition screen, and it builds the target only after TransitionOut has begun. The swap
	/// happens inside the loop, so a second screen with the same name would start another change
	/// from the screen just chosen.
	/// </summary>
	public virtual void Change(string label){
		//------------------------------
		foreach(AbstractScreen screen in screenList){
			if(screen.name == label){
				prevScreen = currentScreen;
				nextScreen = screen;				
				currentScreen.TransitionOut(nextScreen);

				ChangeScreenDetected(currentScreen, nextScreen);
				currentScreen = nextScreen;
				nextScreen.Build();
			}
		}
	}

	/// <summary>
	/// With a transition screen, the params are set on the transition screen's model.
	/// AbstractScreen.Change then copies that model into the target, so the target still receives
	/// _params. Without one, the target gets them directly.
	/// </summary>
	public virtual void Change(AbstractScreen _screen, ScreenModel _params){
		_screen.Build();
		if(currentScreen.transitionScreen != null){
			currentScreen.transitionScreen.setParams(_params);
			currentScreen.Change(_screen);
		}else{
			_screen.setParams(_params);

			prevScreen = currentScreen;
			nextScreen = _screen;				
			currentScreen.TransitionOut(nextScreen);
			
			ChangeScreenDetected(currentScreen, nextScreen);
			currentScreen = nextScreen;
		}
	}

	/// <summary>
	/// Empty hook that screens call when they start transitioning in; subclasses can override it.
	/// </summary>
	public virtual void startTransitionIn(){

	}

	/// <summary>
	/// Same as the callback overload with an empty list.
	/// </summary>
	public virtual void Change(AbstractScreen _screen){
		Change(_screen, new List<Action>());
	}

	public virtual void Change(AbstractScreen _screen, List<Action> callbacks) {
		_screen.Build();
		// This path skips ChangeScreenDetected and leaves currentScreen unchanged, so screen
		// observers and promotion checks do not fire here.
		if (currentScreen.transitionScreen != null) {
			// start first transitioning into the TransitionScreen, and launch the target screen, once the transitionscreen is transitioned into
			currentScreen.TransitionOut(null, callbacks);
			// AbstractScreen.Change gives the target the transition screen's model and records the
			// current screen as prevScreen.
			currentScreen.Change(_screen);
		} else {
			prevScreen = currentScreen;
			nextScreen = _screen;				
			currentScreen.TransitionOut(nextScreen, callbacks);
			
			ChangeScreenDetected(currentScreen, nextScreen);
			currentScreen = nextScreen;
		}
	}

	/// <summary>
	/// Steps back through CustomPrevScreen once per level of difference. For example, currentLevel
	/// 4 and targetLevel 2 give delta 2, so there are two back steps. If 4 were the after-game menu
	/// level, delta drops to 1.
	/// </summary>
	public void GoToUILevel(int currentLevel, int targetLevel, Action refreshCurrentScreenCallback = null)
	{
		int delta = currentLevel - targetLevel;
		if (currentLevel == (int)UILevel.AFTERGAME_MENU)
		{
			delta--; // because we want results, not after game menu in this case
		}

		if (delta > 0)
		{
			for (int i = delta; i > 0; i--)
			{
				CustomPrevScreen();
			}
		}
		else
		{
			// When no back step is needed (delta zero or negative), only the optional refresh
			// callback runs.
			if (refreshCurrentScreenCallback != null)
			{
				refreshCurrentScreenCallback();
			}
		}
	}

	/// <summary>
	/// Signature shared by the leave and enter observers, which receive the screen being left or
	/// entered.
	/// </summary>
	public delegate void ScreenChangedDelegate(AbstractScreen screen);

	private ScreenChangedDelegate screenLeaveObservers;
	private ScreenChangedDelegate screenEnterObservers;

	/// <summary>
	/// Unlike the enter variant, the flag here has no default. Removing a delegate that was never
	/// added leaves the list unchanged, and adding the same one twice makes it run twice.
	/// </summary>
	public void SubscribeToScreenLeave(ScreenChangedDelegate d, bool unsubscribe) {
		if(unsubscribe)
		{
			screenLeaveObservers -= d;
		}
		else
		{
			screenLeaveObservers += d;
		}
	}

	public void SubscribeToScreenEnter(ScreenChangedDelegate d, bool unsubscribe = false) {
		if(unsubscribe)
		{
			screenEnterObservers -= d;
		}
		else
		{
			screenEnterObservers += d;
		}
	}

	/// <summary>
	/// Runs before the caller swaps currentScreen, so observers reading the manager's currentScreen
	/// still see the old screen. The parameter names shadow the fields.
	/// </summary>
	public void ChangeScreenDetected(AbstractScreen currentScreen, AbstractScreen newScreen)
	{
		if (screenLeaveObservers != null)
		{
			// Leave observers get the old screen before enter observers get the new one.
			screenLeaveObservers(currentScreen);
		}
		if (screenEnterObservers != null)
		{
			screenEnterObservers(newScreen);
		}

		// The promotion check runs with the screenLabel of the screen being left, using the
		// SCREEN_EXIT trigger.
		if (currentScreen != null)
		{
			Singleton<GameDataManager>.Instance.PlayerStateData.CheckForPromotions(currentScreen.screenLabel, PromotionWhenToStart.SCREEN_EXIT);
		}
	}
}
