/*
 * Shows the player's clan goal panel, with progress bars, a countdown and a claimable reward pack.
 * OnEnable starts resolving the clan id, either from the cached ClanSystem.myClansID or from a
 * profile-clans request, and then fetches clan info through ClanIdFetched and ClanInfoGetCallback.
 * That callback loads ClanGoalHistory, stores the chosen goal in currentClanGoal and calls Refresh
 * again. currentClanGoal is the shared state: every getter returns a logged fallback while it is
 * null, so Refresh can run before the fetch has finished. ClaimReward marks the goal claimed, adds
 * the items to the inventory, then saves the history with UpdateClanGoal as its callback so the
 * next goal gets fetched. Update redraws the countdown twice a second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameAnalyticsSDK;
using UnityEngine;
using Selrolor.Social.Clans;
using Selrolor.TdF;
using Selrolor.Playlive.Services.Registry;
using UnityEngine.Events;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive;
using TMPro;
using UnityEngine.UI;
using TdF.ResourcesManagement;
using TdF.ResourcesManagement.Loading;
using Selrolor.CrossPromo.CrossPromoInternal;

public class ClanProgress : MonoBehaviour
{
    /// <summary>
    /// Tier of the reward pack. GetPackType derives it from the selected reward's name, and the
    /// tier picks which pack sprite is shown.
    /// </summary>
    public enum ClubPackType
    {
        Gold,
        Silver,
        Bronze,
    }
    #region dataTransportObject
    /// <summary>
    /// Stays null until ClanInfoGetCallback assigns it, and ClaimReward sets it back to null. All
    /// getters below treat null as "no goal" and return a fallback value.
    /// </summary>
    ClanGoalData currentClanGoal;
    #endregion

    #region ViewData
    [SerializeField]
    private ClanMemberListController memberList;
    [SerializeField] RectTransform clanGoalBar;
    [SerializeField] RectTransform personalGoalBar;
    [SerializeField] TextMeshProUGUI NextChestEndsLabel;    // unused
    [SerializeField] TextMeshProUGUI NextChestEndsCounter;  // countdown text
    [SerializeField] TextMeshProUGUI clanGoalBarText;
    [SerializeField] TextMeshProUGUI PersonalGoalBarText;
    [SerializeField] Image progressPercentageFiller;
    [SerializeField] Image packImage;
    [SerializeField] Button packClaimButton;
    /// <summary>
    /// Counts down by frame time in Update. Each time it reaches zero or below, the countdown text
    /// is redrawn and 0.5 is added back.
    /// </summary>
    float timeUpdateTimer;
    #endregion

    #region data
    /// <summary>
    /// Passed as the last argument to every ShopPackReward this class builds.
    /// </summary>
    private const int SOFT_CURRENCY_MULTIPLIER = 2;
    /// <summary>
    /// These three ids are used as sprite names inside the "iap-packs-gfx" bundle, one for each
    /// pack tier.
    /// </summary>
    private const string BRONZE_REWARD_PACK_ID = "ID_SMALL_SHOP_PACK";
    private const string SILVER_REWARD_PACK_ID = "ID_MEDIUM_SHOP_PACK";
    private const string GOLD_REWARD_PACK_ID = "ID_BIG_SHOP_PACK";
    /// <summary>
    /// Set by Refresh and SetupProgresses from the current goal. Update compares it with
    /// ServerTime.Now to draw the countdown.
    /// </summary>
    DateTime timeNextPackFinish;
    /// <summary>
    /// Built by SetupForReward and read by ClaimReward, which turns it into an item collection.
    /// </summary>
    ShopPackReward rewardToClaim;

    PackOpenModalController _PackOpenModal;
    /// <summary>
    /// Looks the modal up lazily. If ModalManager.Instance is still null, it returns null and tries
    /// again on the next access.
    /// </summary>
    private PackOpenModalController PackOpenModal
    {
        get
        {
            if (_PackOpenModal == null && ModalManager.Instance != null)
            {
                _PackOpenModal = ModalManager.Instance.GetModal<PackOpenModalController>("PackOpenModal");
            }
            return _PackOpenModal;
        }
    }

    /// <summary>
    /// Cached copies of the goal numbers for CalculatePercentageFiller. Gained values are clamped
    /// to at least 0 and required values to at least 1.
    /// </summary>
    int _clanFansGained;
    int _clanFansRequired;
    int _personalFansGained;
    int _personalFansRequired;
    #endregion

    List<Profile> clanMembersProfiles = new List<Profile>();

    [SerializeField] GameObject buttonActivePartsContainer;
    [SerializeField] GameObject contributionContainer;
    [SerializeField] GameObject cannontContributeContainer;
    /// <summary>
    /// UpdateClanGoal may only start an asynchronous fetch, so Refresh first draws whatever goal is
    /// held. With a null goal the fallbacks give "not reached", "already claimed" and "joined
    /// after", which produces the progress view plus the cannot-contribute message.
    /// </summary>
    void OnEnable()
    {
        UpdateClanGoal();
        Refresh();
    }

    /// <summary>
    /// Two independent choices are made here. The reward view needs both goals reached and the
    /// reward unclaimed; otherwise the progress view is shown. Separately, the contribution
    /// container or the cannot-contribute container is shown depending on whether the player joined
    /// after the goal was defined.
    /// </summary>
    void Refresh()
    {
        bool clanGoalReached = IsClanGoalReached();
        bool personalGoalReached = IsPersonalGoalReached();
        bool rewardAlreadyClaimed = IsRewardAlreadyClaimed();
        
        timeNextPackFinish = GetTimeNextPackFinishes();

        // For example, with the clan goal reached, the personal goal reached and RewardClaimed
        // false, the claim button is set up. If any one of these fails, only the bars are drawn.
        if (clanGoalReached && personalGoalReached && !rewardAlreadyClaimed)
            SetupForReward();
        else
            SetupProgresses();

        bool didJoinClanAfterGoalDefined = DidJoinClanAfterGoalDefined();

        if (!didJoinClanAfterGoalDefined)
            ShowDisplayingGoalsSetup();
        else
            ShowDisplayingCantContributeMessageSetup();
    }

    /// <summary>
    /// Throttles the countdown redraw to every half second, not every frame.
    /// </summary>
    void Update()
    {
        timeUpdateTimer -= Time.deltaTime;
        if (timeUpdateTimer <= 0)
        {
            // Adding 0.5 instead of assigning it keeps the cadence steady. After a long frame the
            // timer can stay negative, so the text redraws on consecutive frames until it catches
            // up.
            timeUpdateTimer += 0.5F;
            if(timeNextPackFinish > ServerTime.Now)
            {
                TimeSpan span = timeNextPackFinish.Subtract(ServerTime.Now);
                // TotalHours is cast down, so hours can run past 24. For example, 26 h 5 min 3 s
                // is shown as "26:05:03".
                int hours = (int)span.TotalHours;
                int mins = span.Minutes;
                int secs = span.Seconds;
                NextChestEndsCounter.text = hours.ToString("00") + ":" + mins.ToString("00") + ":" + secs.ToString("00");
            }
            else
            {
                NextChestEndsCounter.text = string.Empty;
            }
        }
    }

    #region data retrieval

    public DateTime GetTimeNextPackFinishes()
    {
        if (currentClanGoal != null)
        {
            return currentClanGoal.CurrentSprintEndTime;
        }
        else
        {
            Debug.LogWarning("ClanProgress:GetTimeNextPackFinishes - current clan goal is null!");
            // Returns a time 15 minutes in the past, so Update treats the sprint as over and
            // clears the countdown.
            return ServerTime.Now - new TimeSpan(0, 15, 0);
        }
    }

    public bool IsClanGoalReached()
    {
        if (currentClanGoal != null)
        {
            return currentClanGoal.IsGoalReached();
        }
        else
        {
            Debug.LogWarning("ClanProgress:IsClanGoalReached - current clan goal is null!");
            return false;
        }
    }

    public bool IsPersonalGoalReached()
    {
        if (currentClanGoal != null)
        {
            return currentClanGoal.IsPersonalGoalReached();
        }
        else
        {
            Debug.LogWarning("ClanProgress:IsPersonalGoalReached - current clan goal is null!");
            return false;
        }
    }

    public bool IsRewardAlreadyClaimed()
    {
        if (currentClanGoal != null)
        {
            return currentClanGoal.RewardClaimed;
        }
        else
        {
            Debug.LogWarning("ClanProgress:IsRewardAlreadyClaimed - current clan goal is null!");
            // Returns true when there is no goal, so Refresh never builds the reward view without
            // data.
            return true;
        }
    }

    bool DidJoinClanAfterGoalDefined()
    {
        if (currentClanGoal != null)
            return currentClanGoal.JoinedClanAfterGoalDefined;
        else
        {
            Debug.LogWarning("ClanProgress:DidJoinClanAfterGoalDefined - current clan goal is null!");
            // Returns true when there is no goal, so Refresh shows the cannot-contribute message
            // in that case.
            return true;
        }
    }

    /// <summary>
    /// Draws the non-claim state. It loads the tier sprite, makes the claim button inert and
    /// removes its listeners, then updates both bars and the combined filler. When called two
    /// seconds after a claim, the goal is null, so this draws the Bronze sprite and bars with no
    /// numbers.
    /// </summary>
    private void SetupProgresses()
    {
        switch (GetPackType())
        {
            case ClubPackType.Gold:
                SpriteLoader.LoadSprite(packImage, "iap-packs-gfx", GOLD_REWARD_PACK_ID);
                break;
            case ClubPackType.Silver:
                SpriteLoader.LoadSprite(packImage, "iap-packs-gfx", SILVER_REWARD_PACK_ID);
                break;
            case ClubPackType.Bronze:
                SpriteLoader.LoadSprite(packImage, "iap-packs-gfx", BRONZE_REWARD_PACK_ID);
                break;
        }
        // Recomputed here as well as in Refresh because SetupProgressAfterTime calls this method
        // directly.
        timeNextPackFinish = GetTimeNextPackFinishes();
        packClaimButton.interactable = false;
        packClaimButton.onClick.RemoveAllListeners();
        SetupClanGoalProgress();
        SetupPersonalGoalProgress();
        CalculatePercentageFiller();
    }

    /// <summary>
    /// Draws the clan bar by setting the bar's right anchor to the completion fraction. For
    /// example, 150 of 100 fans is capped to show "100 / 100" with a full bar. A -1 from a missing
    /// goal shows the label alone with a zero-width bar.
    /// </summary>
    private void SetupClanGoalProgress()
    {
        int fansGained = GetClubFansGained();
        int fansRequired = GetClubFansRequired();

        // Caching happens before the cap below, so the cached gained value can be larger than the
        // required one.
        _clanFansGained = Mathf.Max(0, fansGained);
        _clanFansRequired = Mathf.Max(1, fansRequired);

        // progress exceeds 100%
        if (fansGained > fansRequired) fansGained = fansRequired;
        // The zero check avoids dividing by zero, and Min/Max keep the fraction between 0 and 1.
        float GoalProgress = Mathf.Max(0.0f, Mathf.Min (1.0f, (float)fansGained / (fansRequired == 0 ? 1 : fansRequired )));
        // A negative value only comes from the -1 fallbacks returned when there is no goal.
        if (fansGained < 0 || fansRequired < 0)
        {
            clanGoalBarText.text = Singleton<TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_CLANS_PROGRESS_TOTAL_CLUB_GOAL");
            clanGoalBar.anchorMax = new Vector2(0, 1);
        }
        else
        {
            clanGoalBarText.text = Singleton<TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_CLANS_PROGRESS_TOTAL_CLUB_GOAL") + " " + string.Format("{0} / {1}", fansGained, fansRequired);
            clanGoalBar.anchorMax = new Vector2(GoalProgress, 1);
        }
    }

    private int GetClubFansGained()
    {
        if (currentClanGoal != null)
        {
            return currentClanGoal.CurrentFansThisSprintWholeClan;
        }
        else
        {
            Debug.LogWarning("ClanProgress:GetClubFansGained - current clan goal is null!");
            // -1 means "no goal" and makes SetupClanGoalProgress drop the numbers from its label.
            return -1;
        }
    }

    private int GetClubFansRequired()
    {
        if (currentClanGoal != null)
        {
            return currentClanGoal.GoalFansToReachWholeClan;
        }
        else
        {
            Debug.LogWarning("ClanProgress:GetClubFansRequired - current clan goal is null!");
            return -1;
        }
    }

    /// <summary>
    /// This method and ShowDisplayingGoalsSetup always toggle the two containers in opposite
    /// directions.
    /// </summary>
    void ShowDisplayingCantContributeMessageSetup()
    {
        contributionContainer.SetActive(false);
        cannontContributeContainer.SetActive(true);
    }

    void ShowDisplayingGoalsSetup()
    {

        contributionContainer.SetActive(true);
        cannontContributeContainer.SetActive(false);
    }

    /// <summary>
    /// Same logic as SetupClanGoalProgress, applied to the player's own fan count and the personal
    /// bar.
    /// </summary>
    private void SetupPersonalGoalProgress()
    {
        int fansGained = GetPersonalFansGained();
        int fansRequired = GetPersonalFansRequired();

        _personalFansGained = Mathf.Max(0, fansGained);
        _personalFansRequired = Mathf.Max(1, fansRequired);

        // progress exceeds 100%
        if (fansGained > fansRequired) fansGained = fansRequired;
        float GoalProgress = Mathf.Max(0.0f, Mathf.Min(1.0f, (float)fansGained / (fansRequired == 0 ? 1 : fansRequired )));
        if (fansGained < 0 || fansRequired < 0)
        {
            PersonalGoalBarText.text = Singleton<TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_CLANS_PROGRESS_PERSONAL_GOAL");
            personalGoalBar.anchorMax = new Vector2(0, 1);
        }
        else
        {
            PersonalGoalBarText.text = Singleton<TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_CLANS_PROGRESS_PERSONAL_GOAL") + " " + string.Format("{0} / {1}", fansGained, fansRequired);
            personalGoalBar.anchorMax = new Vector2(GoalProgress, 1);
        }
    }

    private int GetPersonalFansGained()
    {
        if (currentClanGoal != null)
        {
            return currentClanGoal.CurrentFansThisSprintPersonal;
        }
        else
        {
            Debug.LogWarning("ClanProgress:GetPersonalFansGained - current clan goal is null!");
            return -1;
        }
    }

    private int GetPersonalFansRequired()
    {
        if (currentClanGoal != null)
        {
            return currentClanGoal.GoalFansToReachPersonal;
        }
        else
        {
            Debug.LogWarning("ClanProgress:GetPersonalFansRequired - current clan goal is null!");
            return -1;
        }
    }

    /// <summary>
    /// Prepares the claim state before any tap happens. It needs a shop pack whose NameLocId equals
    /// the selected reward name; First throws if there is none. It generates the reward contents,
    /// hands them to the pack-open modal, enables the claim button and then redraws the bars.
    /// </summary>
    private void SetupForReward()
    {
        List<ShopPackItem> packItemsList = Singleton<TdF.ResourcesManagement.ItemDatabase>.Instance.GetShopPacksList();
        ShopPackItem packRewardItem = null;

        var packType = GetPackType();


        packRewardItem = packItemsList.Where(obj => obj.NameLocId == currentClanGoal.SelectedReward.PackRewardName).First();
        switch (packType)
        {
            case ClubPackType.Gold:
                SpriteLoader.LoadSprite(packImage, "iap-packs-gfx", GOLD_REWARD_PACK_ID);
                break;
            case ClubPackType.Silver:
                SpriteLoader.LoadSprite(packImage, "iap-packs-gfx", SILVER_REWARD_PACK_ID);
                break;
            case ClubPackType.Bronze:
                SpriteLoader.LoadSprite(packImage, "iap-packs-gfx", BRONZE_REWARD_PACK_ID);
                break;
        }

        rewardToClaim = new ShopPackReward(
            packRewardItem.GenerateCyclistRewardedSlow(true),
            packRewardItem.GenerateBikePartsReward(),
            packRewardItem.GenerateSoftCurrencyReward(),
            SOFT_CURRENCY_MULTIPLIER);

        // The modal is filled now, so ClaimReward only has to open it after the items have been
        // added.
        PackOpenModal.setData(packRewardItem.NameLocId, packRewardItem.RarityId, rewardToClaim);


        SetupButtonForReward();
        clanGoalBar.anchorMax = Vector2.one;
        personalGoalBar.anchorMax = Vector2.one;

        // These calls set the bar anchors again from the goal numbers.
        SetupClanGoalProgress();
        SetupPersonalGoalProgress();
        CalculatePercentageFiller();
    }



    private void SetupButtonForReward()
    {
        buttonActivePartsContainer.SetActive(true);
        packClaimButton.interactable = true;
        packClaimButton.onClick.RemoveAllListeners();
        packClaimButton.onClick.AddListener(ClaimReward);
    }
    /// <summary>
    /// Called first in ClaimReward, so a second tap cannot start another claim.
    /// </summary>
    private void DisableButton()
    {
        buttonActivePartsContainer.SetActive(false);
        packClaimButton.interactable = false;
        packClaimButton.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// Fills the combined meter from both goals together. For example, a clan goal at 40/100 and a
    /// personal goal at 5/10 give 45/110 ≈ 0.41, so the clan numbers carry most of the weight.
    /// </summary>
    private void CalculatePercentageFiller()
    {
        float gained = (_clanFansGained + _personalFansGained);
        float required = (_clanFansRequired + _personalFansRequired);

        // Once both setup methods have run, each cached required value is at least 1.
        if (required > 0)
        {
            float fillValue = gained / required;
            progressPercentageFiller.fillAmount = fillValue;
        }
    }

    /// <summary>
    /// Checks the reward name case-insensitively for BRONZE, then SILVER, then GOLD, and the first
    /// match wins. For example, "club_silver_pack" becomes "CLUB_SILVER_PACK" and returns Silver. A
    /// missing goal, a missing reward or no match all return Bronze.
    /// </summary>
    private ClubPackType GetPackType()
    {
        if (currentClanGoal != null)
        {
            if (currentClanGoal.SelectedReward != null)
            {
                if (currentClanGoal.SelectedReward.PackRewardName.ToUpper().Contains("BRONZE"))
                    return ClubPackType.Bronze;
                if (currentClanGoal.SelectedReward.PackRewardName.ToUpper().Contains("SILVER"))
                    return ClubPackType.Silver;
                if (currentClanGoal.SelectedReward.PackRewardName.ToUpper().Contains("GOLD"))
                    return ClubPackType.Gold;
            }
            else
            {
                Debug.LogError("ClanProgress:GetPackType - selected reward is null!");
            }
        }
        else
        {
            Debug.LogWarning("ClanProgress:GetPackType - current clan goal is null!");
        }
        return ClubPackType.Bronze;
    }

    /// <summary>
    /// RewardClaimed is set before the inventory call. The modal, the top UI refresh, the history
    /// save and the design event only run if the inventory callback reports that the items were
    /// added.
    /// </summary>
    private void ClaimReward()
    {
        DisableButton();
        if (rewardToClaim != null && currentClanGoal != null)
        {
            // mark as claimed
            currentClanGoal.RewardClaimed = true;

            ItemsCollection itemCollection = rewardToClaim.GenerateItemCollection();
            if (itemCollection != null && itemCollection.Count > 0)
            {
                foreach (var item in itemCollection)
                {
                    // Removes underscores from each item key before sending it to analytics, so
                    // "A_B" is sent as "AB".
                    GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, item.Key.Replace("_", string.Empty), item.Value, "Reward", "ClubGoal");
                }
            }
            Singleton<TdF.Player.PlayerInventory>.Instance.AddItems(itemCollection, (bool itemsAdded) =>
            {
                if (itemsAdded)
                {
                    PackOpenModal.Open();
                    (ScreenManager.Instance as TDFScreenManager).topUI.refresh();

                    // Mark data needs to be updated to take new goal if already created
                    Singleton<TdF.Player.PlayerProfile>.Instance.ClanGoalHistory.Save(UpdateClanGoal);

                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Club:ClubGoal:Claimed");
                }
            });

            // Cleared so the getters fall back to their defaults until the re-fetch assigns a new
            // goal.
            currentClanGoal = null;
            StartCoroutine(SetupProgressAfterTime(2f));
        }
        else
        {
            Debug.LogError("ClanProgress::ClaimReward - rewardToClaim: " + (rewardToClaim != null ? "ok" : "NULL") +
                ", currentClanGoal: " + (currentClanGoal != null ? "ok" : "NULL"));
        }
    }

    /// <summary>
    /// Runs on this component, so it stops if the GameObject is deactivated before the delay ends.
    /// </summary>
    private IEnumerator SetupProgressAfterTime(float time)
    {
        yield return new WaitForSeconds(time);
        SetupProgresses();
    }

    /// <summary>
    /// Uses the cached clan id when there is one. Otherwise it asks the server, running that
    /// coroutine through Coroutiner instead of this component.
    /// </summary>
    void UpdateClanGoal()
    {
        if (!string.IsNullOrEmpty(ClanSystem.myClansID))
        {
            ClanIdFetched(ClanSystem.myClansID);
        }
        else
        {
            Coroutiner.StartCoroutine(GetClanId(ClanIdFetched));
        }
    }

    /// <summary>
    /// Calls the callback exactly once: with the first clan's Id on success, or with null when the
    /// request fails, the list is empty or the first entry is null.
    /// </summary>
    IEnumerator GetClanId(Action<string> callback)
    {
        var getClanID = ClanRequestFactory.PrepareGetProfileClansRequest(Singleton<TdF.Player.PlayerProfile>.Instance.GetProfile().Id);
        yield return getClanID.Send();

        bool found = false;
        if (getClanID.IsSuccessful && getClanID.Result.Count > 0 && getClanID.Result[0] != null)
        {
            found = true;
            callback(getClanID.Result[0].Id);
        }
        if(!found)
            callback(null);
    }

    void ClanIdFetched(string clanId)
    {

        if (clanId != null)
        {
            // clanMembersProfiles is passed in here, and ClanInfoGetCallback later reads it as the
            // member profiles.
            Coroutiner.StartCoroutine(MonobehaviourSingleton<PlayliveCoroutineHandler>.Instance.GetClanInfo(clanId, ClanInfoGetCallback,
                clanMembersProfiles, new List<string>
                {
                    "LeagueLevel",
                    "LeagueInternalName",
                    "ClanData",
                    "ClanEventData",
                }, PlayliveManager.ResourcesInitializer, true));
        }
        else
        {
            Debug.LogError("ClanProgress::ClanIdFetched - Clan ID is null!");
        }
    }

    /// <summary>
    /// On success it caches the clan id, which lets later UpdateClanGoal calls skip the id request.
    /// It then creates ClanGoalHistory if needed, loads it, picks the goal and calls Refresh. The
    /// member-list request is sent whether or not any profiles arrived.
    /// </summary>
    void ClanInfoGetCallback(ClanInfo clanInfo, bool isSuccessful)
    {
        if (isSuccessful)
        {
            Helpers.AssertError(clanMembersProfiles != null && clanMembersProfiles.Count > 0,
                "ClanProgress::ClanInfoGetCallback - clanMembersProfiles is " +
                (clanMembersProfiles != null ? clanMembersProfiles.Count.ToString() : "NULL!"));

            //save clanID for BxB:
            ClanSystem.myClansID = clanInfo.ClanID;

            if (clanMembersProfiles != null && clanMembersProfiles.Count > 0)
            {
                if (Singleton<TdF.Player.PlayerProfile>.Instance.ClanGoalHistory == null)
                {
                    Singleton<TdF.Player.PlayerProfile>.Instance.ClanGoalHistory = new ClanGoalHistory();
                }

                Singleton<TdF.Player.PlayerProfile>.Instance.LoadClanGoalHistory(false, clanMembersProfiles);

                // findCurrentClanGoal
                // 1. get data if there is goal with rewards to claim
                ClanGoalData found = Singleton<TdF.Player.PlayerProfile>.Instance.ClanGoalHistory.GetClanGoalWhereThereIsSomethingToClaim();
                if (found != null)
                {
                    currentClanGoal = found;
                }
                // 2. otherwise get current goal
                else
                {
                    currentClanGoal = Singleton<TdF.Player.PlayerProfile>.Instance.ClanGoalHistory.GetCurrentClanGoal(clanMembersProfiles);
                }
                Refresh();
            }
            else
            {
                Debug.LogError("ClanProgress::ClanInfoGetCallback - members list is: " +
                    (clanMembersProfiles != null ? clanMembersProfiles.Count.ToString() : "NULL"));
            }

            // request clan members for MemberListView
            Coroutiner.StartCoroutine(MonobehaviourSingleton<PlayliveCoroutineHandler>.Instance.GetClanMembers(clanInfo.ClanID,
                OnMembersReceived,
                new List<Profile>(), new List<string>()));
        }
        else
        {
            Debug.LogError("ClanProgress::ClanInfoGetCallback - not successfull");
        }
    }

    /// <summary>
    /// Only checks that the list is non-empty; the success flag is not used. The clan id comes from
    /// the first member.
    /// </summary>
    private void OnMembersReceived(List<ClanMemberInfo> _members, bool isSuccesfull)
    {
        if (_members != null && _members.Count > 0)
        {
            memberList.SetData(_members[0].ClanID, _members, null);
        }
    }
    #endregion
    /// <summary>
    /// Switches the screen manager to the leagues screen.
    /// </summary>
    public void PlayOneOnOneButtonTapped()
    {
        (ScreenManager.Instance as TDFScreenManager).GoToLeagues();
    }
}
