/*
 * Keeps the player's gameplay state: team slots and busy cyclists, training counters, XP, level
 * and level rewards, in-app purchase totals, tour tickets that refill over time, the last
 * competition and multi-event played, active promotions, the A/B group and session counters. It
 * converts that state to and from a flat key/value map. Some values are not stored here but passed
 * through to PlayerProfile (team name, nationality, jersey, a mirrored XP) and PlayerInventory
 * (unlocked team slots). Property setters raise ShouldBeSaved. Loading writes backing fields
 * directly and then calls RefreshPlayerType, which saves. SaveToJSONInternal and
 * LoadFromJSONInternal must agree on every key name and numbering scheme.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using Selrolor.TdF;
using TdF.Player;
using Selrolor.Playlive.Entities;
using Selrolor.FenvaLin;

namespace TdF.Player
{
    /// <summary>
    /// Player state data class, containing data used by the gameplay flow.
    /// </summary>
    public class PlayerStateData
    {
        /// <summary>
        /// if any data has been changed.
        /// </summary>
        public bool ShouldBeSaved;

        /// <summary>
        /// Invoked at the end of every GrantXP call, whether or not the level changed.
        /// </summary>
        public delegate void UpdateProfileLevelCallback();
        public UpdateProfileLevelCallback updateProfileLevelCallback = null;

        /// <summary>
        /// Only kept in memory here: SaveToJSONInternal does not write it and LoadFromJSONInternal
        /// does not read it.
        /// </summary>
        public Dictionary<int, string> PlayerDefinedCustomCyclistNames = new Dictionary<int, string>();

        /// <summary>
        /// List of team data of all the cyclists.
        /// </summary>
        public List<TeamData> TeamDataList;

        /// <summary>
        /// Saved as consecutive keys BusyCyclistsList_0, BusyCyclistsList_1 and so on, capped at
        /// the unlocked team slot count. Loading reads keys upward from 0 and stops at the first
        /// index that is missing.
        /// </summary>
        public List<int> BusyCyclistsList;

        /// <summary>
        /// Saved under "PTypeDate". A loaded value is used once by RefreshPlayerType to derive
        /// DaysNotPlayed, and RefreshPlayerType then overwrites it with ServerTime.Now on every
        /// call.
        /// </summary>
        private System.DateTime? lastPlayerTypeCheckDate;

        /// <summary>
        /// NONE means no group has been assigned yet. RefreshPlayerType may then pick A or B. The
        /// value is saved under "PTG" as "A" or "B", and only when it is not NONE.
        /// </summary>
        public TestGroupType TestGroupType = TestGroupType.NONE;

        /// <summary>
        /// How many days player has not played.
        /// </summary>
        public int DaysNotPlayed = -1;

        /// <summary>
        /// Current player type - NON_PAYER/NEW_PAYER/RETURNING_PAYER
        /// </summary>
        public PlayerTypeForPromotions PlayerType = PlayerTypeForPromotions.NON_PAYER;

        /// <summary>
        /// Current player promotions.
        /// </summary>
        public List<PromotionData> CurrentPlayerPromotions = new List<PromotionData>();

        /// <summary>
        /// These two counters are neither serialised nor changed by this class.
        /// </summary>
        public int AmountOfPromosBoughtWithoutLeavingOutgame = 0;
        public int AmountOfBikePromosBoughtWithoutLeavingOutgame = 0;
        /// <summary>
        /// Signed streak: a positive value counts consecutive wins and a negative value counts
        /// consecutive losses. HandleGameplay keeps it up to date. It is saved under "Plays".
        /// </summary>
        public int GameplaysInARow = 0;
        /// <summary>
        /// Saved under "Ses". LoadFromJSONInternal adds one on the first load of each run.
        /// </summary>
        public int SessionNumber = 0;
        /// <summary>
        /// Starts at 8000 when no "SesB" key has been loaded. It is incremented together with
        /// SessionNumber.
        /// </summary>
        public int SessionNumberFromNotLiked = 8000;

        /// <summary>
        /// Number of level rewards already granted. It is the index into levelData.RewardsForLevels
        /// where GrantXP resumes granting, and it is saved only when positive.
        /// </summary>
        private int highestLevelRewardClaimed;

        /// <summary>
        /// Static, so it survives new instances and repeated loads. The session counters are
        /// therefore incremented at most once per application run.
        /// </summary>
        private static bool sessionNumberIncreased = false;

        /// <summary>
        /// Requires GameDataManager.Instance to already hold LevelStaticData and
        /// TourTicketStaticData, because Reset reads MaxTickets.
        /// </summary>
        public PlayerStateData()
        {
            levelData = GameDataManager.Instance.LevelStaticData;
            Reset();
        }

        /// <summary>
        /// Copied verbatim to and from the "Timestamp" key. This class does not set it elsewhere.
        /// </summary>
        public string Timestamp { get; set; }

        /// <summary>
        /// Name of the player-defined team.
        /// </summary>
        public string PlayerDefinedTeamName
        {
            // Read-only pass-through. The name lives in PlayerProfile and is not part of this
            // class's save data.
            get { return PlayerProfile.Instance.UniqueTeamName; }
        }

        /// <summary>
        /// Nationality of the player-defined team.
        /// </summary>
        public string PlayerDefinedTeamNationality
        {
            // Pass-through to PlayerProfile. Setting it does not raise ShouldBeSaved.
            get
            {
                return PlayerProfile.Instance.GetNationality();
            }
            set
            {
                PlayerProfile.Instance.SetNationality(value);
            }
        }

        /// <summary>
        /// Jersey choice of the player-defined team.
        /// </summary>
        public JerseyStaticData PlayerDefinedTeamJersey
        {
            // Pass-through to PlayerProfile. Setting it does not raise ShouldBeSaved.
            get
            {
                JerseyStaticData data = PlayerProfile.Instance.GetJersey();
                return data;
            }
            set
            {
                PlayerProfile.Instance.SetJersey(value);
            }
        }

        private bool _pushNotificationsOn;

        /// <summary>
        /// Reset defaults this to true. The value is always written under "PushNotificationsOn".
        /// </summary>
        public bool PushNotificationsOn
        {
            get { return _pushNotificationsOn; }
            set
            {
                _pushNotificationsOn = value;
                ShouldBeSaved = true;
            }
        }

        private int _totalTrainingsDone;
        /// <summary>
        /// Always saved. Loading restores the backing field without marking the state dirty.
        /// </summary>
        public int TotalTrainingsDone
        {
            get
            {
                return _totalTrainingsDone;
            }
            set
            {
                _totalTrainingsDone = value;
                ShouldBeSaved = true;
            }
        }

        private bool _everTrained5CyclistsAtOnce;

        /// <summary>
        /// Written to the save data only when true, so an absent key leaves the current value,
        /// which is false after Reset.
        /// </summary>
        public bool EverTrained5CyclistsAtOnce
        {
            get
            {
                return _everTrained5CyclistsAtOnce;
            }
            set
            {
                _everTrained5CyclistsAtOnce = value;
                ShouldBeSaved = true;
            }
        }

        /// <summary>
        /// Set by the parameterless RefillTourTickets. It is not serialised.
        /// </summary>
        public bool BoughtStaminaRefill = false;

        /// <summary>
        /// Level thresholds and per-level rewards. Level, LevelProgress, the XPNeeded properties
        /// and GrantXP all read it.
        /// </summary>
        private LevelStaticData levelData = null;

        private int _xp;
        /// <summary>
        /// The getter takes the larger of the local value and PlayerProfile's XP, so XP never drops
        /// when read here. For example, with _xp 120 and profile XP 150, it returns 150 and stores
        /// 150. The setter also refuses to go below the profile value, then pushes the result back
        /// to PlayerProfile.
        /// </summary>
        public int XP
        {
            get
            {
                int temp = PlayerProfile.Instance.GetXP();
                if (temp > _xp)
                {
                    _xp = temp;
                }
                return _xp;
            }
            set
            {
                _xp = value;
                int temp = PlayerProfile.Instance.GetXP();
                if (temp > _xp)
                {
                    _xp = temp;
                }
                PlayerProfile.Instance.SetXP(_xp);
                ShouldBeSaved = true;
            }
        }
        /// <summary>
        /// Counts how many ascending thresholds XP has reached, then adds one. With thresholds
        /// [100, 250, 500] and XP 260, the loop passes 100 and 250 and stops at 500, so the level
        /// is 3. XP 0 gives level 1, and the maximum is Length + 1.
        /// </summary>
        public int Level
        {
            get
            {
                int level = 0;
                while (level < levelData.ExpRequiredForNextLevel.Length && XP >= levelData.ExpRequiredForNextLevel[level])
                {
                    level++;
                }
                return level + 1;
            }
        }

        /// <summary>
        /// Fraction of the way through the current level. Level is evaluated first and goes through
        /// the XP getter, so _xp is already synced upward before it is read here. With thresholds
        /// [100, 250, 500] and XP 260: toUse 2, gap 500 - 250 = 250, XP into the level 260 - 250 =
        /// 10, result 0.04. At the top level it returns 1.
        /// </summary>
        public float LevelProgress
        {
            get
            {
                int toUse = Level - 1;
                if (toUse >= levelData.ExpRequiredForNextLevel.Length)
                {
                    return 1f;
                }
                else
                {
                    int levelGap = levelData.ExpRequiredForNextLevel[toUse];
                    int xpInCurrentLevel = _xp;
                    // At level 1 there is no lower threshold, so the gap is the first threshold
                    // and all of _xp counts toward it.
                    if (toUse > 0)
                    {
                        levelGap -= levelData.ExpRequiredForNextLevel[toUse - 1];
                        xpInCurrentLevel -= levelData.ExpRequiredForNextLevel[toUse - 1];
                    }
                    return xpInCurrentLevel / ((float)levelGap);
                }
            }
        }
        /// <summary>
        /// Threshold of the level before the current one, clamped into the array. With thresholds
        /// [100, 250, 500], level 3 gives index 1 and returns 250. Level 1 clamps to index 0 and
        /// returns 100, not 0.
        /// </summary>
        public int XPNeededForPreviousLevel
        {
            get
            {
                int i = Level - 2;
                if (i < 0)
                    i = 0;
                else if (i >= levelData.ExpRequiredForNextLevel.Length)
                    i = levelData.ExpRequiredForNextLevel.Length - 1;
                return levelData.ExpRequiredForNextLevel[i];
            }
        }
        /// <summary>
        /// Threshold for reaching the next level, clamped into the array. With thresholds [100,
        /// 250, 500], level 3 gives 500. The top level, 4, also clamps to index 2 and returns 500.
        /// </summary>
        public int XPNeededForNextLevel
        {
            get
            {
                int i = Level - 1;
                if (i < 0)
                    i = 0;
                else if (i >= levelData.ExpRequiredForNextLevel.Length)
                    i = levelData.ExpRequiredForNextLevel.Length - 1;
                return levelData.ExpRequiredForNextLevel[i];
            }
        }

        public bool IsIAPAlreadyMade
        {
            get
            {
                if (InAppPurchasesMade > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        private int _inAppPurchasesMade;

        /// <summary>
        /// -1 until a day value is loaded. This class only saves and loads it.
        /// </summary>
        public int IAPAnalyticsSentForDay = -1;
        /// <summary>
        /// Increased by AddNewIAPToHistory. ResetIAPHistory does not clear it, unlike
        /// totalMoneySpentOnIAPs.
        /// </summary>
        public float IAPAnalyticsSumOfPurchases = 0;
        /// <summary>
        /// Written to the save data only when positive. IsIAPAlreadyMade reads it.
        /// </summary>
        public int InAppPurchasesMade
        {
            get
            {
                return _inAppPurchasesMade;
            }
            set
            {
                _inAppPurchasesMade = value;
                ShouldBeSaved = true;
            }
        }

        /// <summary>
        /// Replaced by each GrantXP call with the items collected during that call, then handed to
        /// LevelUpCallback.
        /// </summary>
        public Selrolor.Playlive.Entities.ItemsCollection lastRewards = new ItemsCollection();

        private System.DateTime? _lastIAPDate;

        /// <summary>
        /// Saved as a string through Helpers.DateTimeToString, and only when it has a value.
        /// </summary>
        public System.DateTime? LastIAPDate
        {
            get { return _lastIAPDate; }
            set
            {
                _lastIAPDate = value;
                ShouldBeSaved = true;
            }
        }

        /// <summary>
        /// Only this class can change it. The setter does not raise ShouldBeSaved, so
        /// AddNewIAPToHistory and ResetIAPHistory set the flag themselves.
        /// </summary>
        public float totalMoneySpentOnIAPs
        { get; private set; }

        private bool _is1stTimeOfferBought;
        public bool Is1stTimeOfferBought
        {
            get { return _is1stTimeOfferBought; }
            set
            {
                _is1stTimeOfferBought = value;
                ShouldBeSaved = true;
            }
        }

        private int _lastPlayedCompetitionId;

        public int LastPlayedCompetitionId
        {
            get { return _lastPlayedCompetitionId; }
            set
            {
                _lastPlayedCompetitionId = value;
                ShouldBeSaved = true;
            }
        }

        /// <summary>
        /// Returns "None" when the id is not positive or when FindCompetitionStaticData finds
        /// nothing.
        /// </summary>
        public string LastPlayedCompetitionLocId
        {
            get
            {
                if (LastPlayedCompetitionId > 0)
                {
                    CompetitionStaticData comp = GameDataManager.Instance.CareerStateData.FindCompetitionStaticData(LastPlayedCompetitionId);
                    if (comp != null)
                    {
                        return comp.NameLocalizationId;
                    }
                }
                return "None";
            }
        }

        /// <summary>
        /// Public field behind the property. Writing to the field directly skips ShouldBeSaved.
        /// </summary>
        public TournamentType _lastPlayedMultiEventType;

        public TournamentType LastPlayedMultiEventType
        {
            get { return _lastPlayedMultiEventType; }
            set
            {
                _lastPlayedMultiEventType = value;
                ShouldBeSaved = true;
            }
        }

        public string _lastPlayedMultiEventId;

        public string LastPlayedMultiEventId
        {
            get { return _lastPlayedMultiEventId; }
            set
            {
                _lastPlayedMultiEventId = value;
                ShouldBeSaved = true;
            }
        }

        /// <summary>
        /// Any type other than ONE_DAY_EVENT searches the weekly list. Returns the matching event's
        /// EventName, or "None" when no entry has this id.
        /// </summary>
        public string LastPlayedMultiEventLocId
        {
            get
            {
                var list = GameDataManager.Instance.WeeklyEventStaticDataList;
                switch (_lastPlayedMultiEventType)
                {
                    case TournamentType.STANDARD:
                    default:
                        list = GameDataManager.Instance.WeeklyEventStaticDataList;
                        break;

                    case TournamentType.ONE_DAY_EVENT:
                        list = GameDataManager.Instance.OneDayEventsStaticDataList;
                        break;

                }
                MultiEventStaticData ev = list.Find((e) =>
                {
                    return e.EventID == _lastPlayedMultiEventId;
                });
                if (ev != null)
                {
                    return ev.EventName;
                }
                return "None";
            }
        }

        private int _tourTickets;

        /// <summary>
        /// The private setter raises ShouldBeSaved, but most ticket changes in this class write
        /// _tourTickets directly and call SavePlayerStateData instead.
        /// </summary>
        public int TourTickets
        {
            get { return _tourTickets; }
            private set
            {
                _tourTickets = value;
                ShouldBeSaved = true;
            }
        }

        private System.DateTime _tourTokenLastRefillTime;

        /// <summary>
        /// DateTime.MinValue means it was never set. CheckTourTicketRefill sets it to server time
        /// on first use.
        /// </summary>
        public DateTime TourTokenLastRefillTime
        {
            get { return _tourTokenLastRefillTime; }
            private set
            {
                _tourTokenLastRefillTime = value;
                ShouldBeSaved = true;
            }
        }

        /// <summary>
        /// Nested team and promotion data are embedded as their own JSON strings (asObject false),
        /// and the whole map is encoded once.
        /// </summary>
        public string SaveToJSON()
        {
            return MiniJSON.JsonEncode(new Hashtable(SaveToJSONInternal(false)));
        }

        /// <summary>
        /// Same keys as SaveToJSON, but nested team and promotion data stay as dictionaries instead
        /// of strings.
        /// </summary>
        public Dictionary<string,object> SaveToJSONObject()
        {
            return (SaveToJSONInternal(true));
        }

        /// <summary>
        /// Several keys are written only when they differ from the default. The loader leaves a
        /// field unchanged when its key is absent, so a missing key keeps whatever value is
        /// current, normally the Reset value.
        /// </summary>
        public Dictionary<string, object> SaveToJSONInternal(bool asObject)
        {
            Dictionary<string, object> save = new Dictionary<string, object>();

            save.Add("Timestamp", Timestamp);

            // Only unlocked slots are saved, so data in locked slots is not written.
            for (int i = 0; i < this.TeamDataList.Count && i < LastUnlockedTeamSlot(); ++i)
            {
                if (asObject)
                {
                    save.Add("PlayerTeamData_" + i, this.TeamDataList[i].SaveToJsonObject(false));
                }
                else
                {
                    save.Add("PlayerTeamData_" + i, this.TeamDataList[i].SaveToJson(false));
                }
            }

            for (int i = 0; i < BusyCyclistsList.Count && i < LastUnlockedTeamSlot(); ++i)
            {
                save.Add("BusyCyclistsList_" + i, BusyCyclistsList[i]);
            }
            save.Add("TotalTrainingsDone", TotalTrainingsDone);
            if (EverTrained5CyclistsAtOnce)
            {
                save.Add("EverTrained5CyclistsAtOnce", EverTrained5CyclistsAtOnce);
            }
            // Goes through the XP getter, so the saved value is the larger of local XP and profile
            // XP.
            save.Add("XP", XP);
            if (highestLevelRewardClaimed > 0)
                save.Add("HighestLevelRewardClaimed", highestLevelRewardClaimed);
            if (InAppPurchasesMade > 0)
            {
                save.Add("InAppPurchasesMade", InAppPurchasesMade);
            }
            if (LastIAPDate.HasValue)
            {
                if (LastIAPDate.HasValue)
                    save.Add("LastIAPDate", Helpers.DateTimeToString(LastIAPDate.Value));
            }
            if (Is1stTimeOfferBought)
            {
                save.Add("Is1stTimeOfferBought", Is1stTimeOfferBought);
            }
            save.Add("totalMoneySpentOnIAPs", totalMoneySpentOnIAPs);
            save.Add("IAPAnalyticsSentForDay", IAPAnalyticsSentForDay);
            save.Add("IAPAnalyticsSumOfPurchases", IAPAnalyticsSumOfPurchases);
            save.Add("PushNotificationsOn", PushNotificationsOn);
            save.Add("TourTickets", TourTickets);
            save.Add("TourTokenLastRefillTime", Helpers.DateTimeToString(TourTokenLastRefillTime));
            save.Add("GameVersion", "1.3.6");
            save.Add("Plays", GameplaysInARow);
            // Ids and the enum are stored as strings. The loader parses value.ToString(), so both
            // numeric and string forms read back.
            save.Add("LastPlayedCompetitionId", this.LastPlayedCompetitionId.ToString());
            save.Add("LastPlayedMultiEventType", ((int)this.LastPlayedMultiEventType).ToString());
            if (this.LastPlayedMultiEventId != null)
                save.Add("LastPlayedMultiEventId", this.LastPlayedMultiEventId.ToString());
            // Promotions go into two independently numbered series: non-clan ones as CurrPromo0,
            // CurrPromo1… and IAP_CLAN ones as CurrClanPromo0…. Each series stays gap-free, which
            // the loader needs because it stops at the first missing index. For example, [regular,
            // clan, regular] gives CurrPromo0, CurrClanPromo0 and CurrPromo1.
            if (CurrentPlayerPromotions != null)
            {
                int subPromosCount = 0;
                int clanPromosCount = 0;
                for (int i = 0; i < CurrentPlayerPromotions.Count; i++)
                {
                    PromotionData data = CurrentPlayerPromotions[i];
                    string key = "CurrPromo" + i;
                    // Reads StaticData.Type, so every promotion in the list must have static data
                    // here.
                    if (data.StaticData.Type != Selrolor.TdF.PromotionType.IAP_CLAN)
                    {
                        key = "CurrPromo" + subPromosCount;
                        subPromosCount++;
                    }
                    else
                    {
                        key = "CurrClanPromo" + clanPromosCount;
                        clanPromosCount++;
                    }
                    if (asObject)
                    {
                        save.Add(key, data.SaveToJsonObject());
                    }
                    else
                    {
                        save.Add(key, data.SaveToJson());
                    }
                }
            }
            if (lastPlayerTypeCheckDate != null)
                save.Add("PTypeDate", Helpers.DateTimeToString(lastPlayerTypeCheckDate.Value));
            if (TestGroupType != TestGroupType.NONE)
                save.Add("PTG", TestGroupType == TestGroupType.TEST_GROUP_A ? "A" : "B");
            save.Add("Ses", SessionNumber);
            save.Add("SesB", SessionNumberFromNotLiked);

            return save;
        }

        /// <summary>
        /// Fill player state data object based on load JSON, called when player logs in.
        /// </summary>
        /// <param name="json">Json.</param>
        public void LoadFromJSON(string json)
        {
            if (json == null)
            {
                return;
            }
            Hashtable data = (Hashtable)MiniJSON.JsonDecode(json);
            if (data != null)
            {
                LoadFromJSONInternal(data);
            }
        }

        /// <summary>
        /// Only a Dictionary&lt;string, object&gt; is accepted, and anything else is ignored. It is
        /// wrapped in a Hashtable so one loader serves both the string and the object paths.
        /// </summary>
        public void LoadFromJSONObject(object json)
        {
            if (json != null)
            {
                if (json is Dictionary<string, object>)
                {
                    Dictionary<string, object> data = json as Dictionary<string, object>;

                   
                        LoadFromJSONInternal(new Hashtable(data));
                }
            }
        }

        /// <summary>
        /// Fill player state data object based on load JSON, called when player logs in.
        /// </summary>
        /// <param name="data">Data.</param>
        private void LoadFromJSONInternal(Hashtable data)
        {
            if (data != null)
            {
                if (data.ContainsKey("Timestamp"))
                {
                    Timestamp = (string)data["Timestamp"];
                }
                // Fixed at five to match the five TeamData objects made by InitIfNeeded. A string
                // value is nested JSON from SaveToJSON, and anything else is the object form from
                // SaveToJSONObject.
                for (int i = 0; i < 5; ++i)
                {
                    string key = "PlayerTeamData_" + i;
                    if (data.ContainsKey(key))
                    {
                        if (data[key] is string)
                        {
                            TeamDataList[i].LoadFromJson((string)(data[key]));
                        }
                        else
                        {
                            TeamDataList[i].LoadFromJsonObject(((data[key])));
                        }
                    }
                }

                // Rebuilt from scratch. Reading stops at the first missing index, so entries after
                // a gap are not loaded.
                BusyCyclistsList.Clear();
                int j = 0;
                while (data.ContainsKey("BusyCyclistsList_" + j))
                {
                    BusyCyclistsList.Add(int.Parse(data["BusyCyclistsList_" + j].ToString()));
                    ++j;
                }
                if (data.ContainsKey("TotalTrainingsDone"))
                {
                    // Backing fields are assigned directly, so loading itself does not raise
                    // ShouldBeSaved.
                    this._totalTrainingsDone = int.Parse(data["TotalTrainingsDone"].ToString());
                }
                if (data.ContainsKey("EverTrained5CyclistsAtOnce"))
                {
                    this._everTrained5CyclistsAtOnce = bool.Parse(data["EverTrained5CyclistsAtOnce"].ToString());
                }

                if (data.ContainsKey("XP"))
                {
                    this._xp = int.Parse(data["XP"].ToString());
                }
                if (data.ContainsKey("HighestLevelRewardClaimed"))
                    this.highestLevelRewardClaimed = int.Parse(data["HighestLevelRewardClaimed"].ToString());
                if (data.ContainsKey("InAppPurchasesMade"))
                {
                    this._inAppPurchasesMade = int.Parse(data["InAppPurchasesMade"].ToString());
                }
                if (data.ContainsKey("LastIAPDate"))
                {
                    this._lastIAPDate = Helpers.StringToDateTime(data["LastIAPDate"].ToString());
                }
                if (data.ContainsKey("Is1stTimeOfferBought"))
                {
                    this._is1stTimeOfferBought = bool.Parse(data["Is1stTimeOfferBought"].ToString());
                }
                if (data.ContainsKey("totalMoneySpentOnIAPs"))
                {
                    this.totalMoneySpentOnIAPs = float.Parse(data["totalMoneySpentOnIAPs"].ToString());
                }
                if (data.ContainsKey("IAPAnalyticsSentForDay"))
                {
                    this.IAPAnalyticsSentForDay = int.Parse(data["IAPAnalyticsSentForDay"].ToString());
                }
                if (data.ContainsKey("IAPAnalyticsSumOfPurchases"))
                {
                    this.IAPAnalyticsSumOfPurchases = float.Parse(data["IAPAnalyticsSumOfPurchases"].ToString());
                }
                if (data.ContainsKey("PushNotificationsOn"))
                {
                    this._pushNotificationsOn = bool.Parse(data["PushNotificationsOn"].ToString());
                }
                if (data.ContainsKey("TourTickets"))
                {
                    this._tourTickets = int.Parse(data["TourTickets"].ToString());
                }
                if (data.ContainsKey("TourTokenLastRefillTime"))
                {
                    this._tourTokenLastRefillTime = Helpers.StringToDateTime(data["TourTokenLastRefillTime"].ToString());
                }
                if (data.ContainsKey("Plays"))
                {
                    this.GameplaysInARow = int.Parse(data["Plays"].ToString());
                }
                if (data.ContainsKey("LastPlayedCompetitionId"))
                {
                    this._lastPlayedCompetitionId = int.Parse(data["LastPlayedCompetitionId"].ToString());
                }
                if (data.ContainsKey("LastPlayedMultiEventType"))
                {
                    this._lastPlayedMultiEventType = (TournamentType)(int.Parse(data["LastPlayedMultiEventType"].ToString()));
                }
                if (data.ContainsKey("LastPlayedMultiEventId"))
                {
                    this._lastPlayedMultiEventId = data["LastPlayedMultiEventId"].ToString();
                }
                // The list is cleared and then filled with non-clan promotions followed by clan
                // promotions, each read until its first missing key and capped at 100. Entries
                // without static data, or for which PromotionStillOngoing is false, are dropped.
                if (CurrentPlayerPromotions == null)
                {
                    CurrentPlayerPromotions = new List<PromotionData>();
                }
                CurrentPlayerPromotions.Clear();
                for (int i = 0; i < 100; i++)
                {
                    string key = "CurrPromo" + i;
                    if (data.ContainsKey(key))
                    {
                        PromotionData promo = new PromotionData();
                        if (data[key] is string)
                        {
                            promo.LoadFromJson((string)data[key]);
                        }
                        else
                        {
                            promo.LoadFromJsonObject(data[key]);
                        }
                        if (promo != null && promo.StaticData != null && promo.PromotionStillOngoing())
                        {
                            CurrentPlayerPromotions.Add(promo);
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                for (int i = 0; i < 100; i++)
                {
                    string key = "CurrClanPromo" + i;
                    if (data.ContainsKey(key))
                    {
                        ClanIAPPromotionData promo = new ClanIAPPromotionData();
                        if (data[key] is string)
                        {
                            promo.LoadFromJson((string)data[key]);
                        }
                        else
                        {
                            promo.LoadFromJsonObject(data[key]);
                        }
                        if (promo != null && promo.StaticData != null && promo.PromotionStillOngoing())
                        {
                            CurrentPlayerPromotions.Add(promo);
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                if (data.ContainsKey("PTypeDate"))
                {
                    this.lastPlayerTypeCheckDate = Helpers.StringToDateTime(data["PTypeDate"].ToString());
                }
                if (data.ContainsKey("PTG"))
                {
                    // Any stored value other than "A" maps to TEST_GROUP_B.
                    this.TestGroupType = (data["PTG"].ToString().Equals("A")) ? TestGroupType.TEST_GROUP_A : TestGroupType.TEST_GROUP_B;
                }
                if (data.ContainsKey("Ses"))
                {
                    this.SessionNumber = int.Parse(data["Ses"].ToString());
                }
                if (data.ContainsKey("SesB"))
                {
                    this.SessionNumberFromNotLiked = int.Parse(data["SesB"].ToString());
                }

                // The first load in a run increments both counters. Later loads, even on other
                // instances, keep the loaded values.
                if (sessionNumberIncreased == false)
                {
                    this.SessionNumber++;
                    this.SessionNumberFromNotLiked++;
                    sessionNumberIncreased = true;
                }
            }
            // Called even when data is null.
            RefreshPlayerType();
        }

        /// <summary>
        /// sets the most basic values for profile.
        /// </summary>
        public void Reset()
        {
            _totalTrainingsDone = 0;
            _everTrained5CyclistsAtOnce = false;
            _xp = 0;
            highestLevelRewardClaimed = 0;
            _inAppPurchasesMade = 0;
            _lastIAPDate = null;
            totalMoneySpentOnIAPs = 0;
            _is1stTimeOfferBought = false;
            _pushNotificationsOn = true;
            _tourTickets = GameDataManager.Instance.TourTicketStaticData.MaxTickets;
            _lastPlayedCompetitionId = 0;
            _lastPlayedMultiEventType = TournamentType.STANDARD;
            _lastPlayedMultiEventId = null;
            InitIfNeeded();
            ShouldBeSaved = false;
        }

        /// <summary>
        /// Always creates new lists, regardless of their current content. Five slots are created
        /// because LoadFromJSONInternal indexes 0 to 4 and BuyNextTeamSlot indexes
        /// LastUnlockedTeamSlot() - 1.
        /// </summary>
        private void InitIfNeeded()
        {
            TeamDataList = new List<TeamData>();
            for (int i = 0; i < 5; ++i)
            {
                TeamDataList.Add(new TeamData(null, true, false));
            }
            BusyCyclistsList = new List<int>();
        }

        public bool IsNextTeamSlotAffordable()
        {
            return PlayerInventory.Instance.IsNextTeamSlotAffordable();
        }

        public int LastUnlockedTeamSlot()
        {
            return PlayerInventory.Instance.LastUnlockedTeamSlot();
        }

        /// <summary>
        /// Returns the unlocked team with the highest GetValueAsInteger. On a tie the earlier slot
        /// wins, and the result is null when no slot is unlocked.
        /// </summary>
        public TeamData GetBestPlayerTeam()
        {
            int lastUnlockedTeamSlot = GameDataManager.Instance.PlayerStateData.LastUnlockedTeamSlot();
            int fitnessMax = Int32.MinValue;
            TeamData bestTeam = null;
            for (int i = 0; i < lastUnlockedTeamSlot && i < TeamDataList.Count; ++i)
            {
                TeamData currentTeam = TeamDataList[i];
                int teamFitness = currentTeam.GetValueAsInteger();
                if (fitnessMax < teamFitness)
                {
                    fitnessMax = teamFitness;
                    bestTeam = currentTeam;
                }
            }
            return bestTeam;
        }

        /// <summary>
        /// Buys the next team slot.
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="errorCallback"></param>
        public void BuyNextTeamSlot(System.Action callback, System.Action<Exception> errorCallback)
        {
            Helpers.ShowWaitingPopup(true);
            PlayerInventory.Instance.BuyNextTeamSlot(
                () =>
                {
                    Helpers.ShowWaitingPopup(false);
                    int teamSlot = PlayerInventory.Instance.LastUnlockedTeamSlot();
                    TeamDataList[teamSlot - 1].Reset();
                    PlayerProfile.Instance.SavePlayerStateData();
                    if (callback != null)
                    {
                        callback();
                    }
                },
                (ex) =>
                {
                    Helpers.ShowWaitingPopup(false);
                    if (errorCallback != null)
                    {
                        errorCallback(ex);
                    }
                }
           );
        }

        /// <summary>
        /// Succeeds only when newCyclist is non-null and its id is in BoughtCyclistsIds. If that
        /// cyclist is already on the team, the two positions are swapped: team [A, B, C] with slot
        /// 0 selected and new cyclist C becomes [C, B, A]. Otherwise the selected cyclist is
        /// replaced in place, the new one is linked to the team, and the team cache is reset. When
        /// it returns false, nothing changes.
        /// </summary>
        public bool ReplaceCyclist(int currentTeamID, int currentSelectedID, CyclistData newCyclist)
        {
            Helpers.AssertError(currentSelectedID >= 0 && currentSelectedID < TeamDataList[currentTeamID].Cyclists.Count, "PlayerStateData::ReplaceCyclist - wrong selected ID: " + currentSelectedID.ToString() + ", cyclists count in the team: " + TeamDataList[currentTeamID].Cyclists.Count);
            CyclistData currentCyclist = TeamDataList[currentTeamID].Cyclists[currentSelectedID];
            if (newCyclist != null && PlayerInventory.Instance.BoughtCyclistsIds.Contains(newCyclist.StaticData.CyclistId))
            {
                CyclistData alreadyOnTeam = TeamDataList[currentTeamID].Cyclists.Find(c => c.StaticData.CyclistId == newCyclist.StaticData.CyclistId);
                if (alreadyOnTeam != null)
                {
                    int cur = TeamDataList[currentTeamID].Cyclists.IndexOf(alreadyOnTeam);
                    int other = TeamDataList[currentTeamID].Cyclists.IndexOf(currentCyclist);
                    TeamDataList[currentTeamID].Cyclists[cur] = currentCyclist;
                    TeamDataList[currentTeamID].Cyclists[other] = newCyclist;
                    ShouldBeSaved = true;
                    return true;
                }
                else
                {
                    int currentPosition = TeamDataList[currentTeamID].Cyclists.IndexOf(currentCyclist);
                    TeamDataList[currentTeamID].Cyclists.Remove(currentCyclist);
                    newCyclist.TeamData = TeamDataList[currentTeamID];
                    TeamDataList[currentTeamID].Cyclists.Insert(currentPosition, newCyclist);
                    TeamDataList[currentTeamID].ResetCache();
                    ShouldBeSaved = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the amount to both the lifetime total and the analytics sum, then marks the state
        /// dirty.
        /// </summary>
        public void AddNewIAPToHistory(float prize, DateTime time)
        {
            totalMoneySpentOnIAPs += prize;
            IAPAnalyticsSumOfPurchases += prize;
            ShouldBeSaved = true;
        }

        /// <summary>
        /// Clears only totalMoneySpentOnIAPs. IAPAnalyticsSumOfPurchases keeps its value.
        /// </summary>
        public void ResetIAPHistory()
        {
            totalMoneySpentOnIAPs = 0;
            ShouldBeSaved = true;
        }

        /// <summary>
        /// Adds XP, raises it to at least PlayerProfile's value, and pushes it to the profile. The
        /// save flag is passed on to SetXP and SavePlayerStateData.
        /// </summary>
        public void GrantXP(int xp, System.Action callback, bool save = true)
        {
            int prevLevel = Level;
            _xp += xp;
            int temp = PlayerProfile.Instance.GetXP();
            if (temp > _xp)
            {
                _xp = temp;
            }
            PlayerProfile.Instance.SetXP(_xp, save);
            lastRewards = new Selrolor.Playlive.Entities.ItemsCollection();
            int rewardslength = levelData.RewardsForLevels.Length;
            int staminaToGive = 0;
            // Grants rewards for every index from highestLevelRewardClaimed up to Level - 2. For
            // example, with 1 already claimed and a new level of 4, it grants rewards[1] and
            // rewards[2] and sets the claimed count to 3. A full-refill level replaces the stamina
            // amount gathered so far with the gap to MaxTickets, and later levels add to it. Items
            // and stamina are only collected here and passed to LevelUpCallback.
            for (int i = highestLevelRewardClaimed; i < Level - 1 && i < rewardslength; ++i)
            {
                Helpers.AddItemsToItemCollection(ref lastRewards, levelData.RewardsForLevels[i]);
                highestLevelRewardClaimed = i + 1;
                if (levelData.ShouldFullStaminaRefillHappen.Length > i && levelData.ShouldFullStaminaRefillHappen[i])
                    staminaToGive = GameDataManager.Instance.TourTicketStaticData.MaxTickets - GameDataManager.Instance.PlayerStateData.TourTickets;
                else
                    staminaToGive += (levelData.HowManyStaminaToGive.Length > i) ? levelData.HowManyStaminaToGive[i] : 0;
            }
            int newLevel = Level;
            bool callbackWasTriggered = false;
            // If the level went up and a LevelUpCallback exists, that callback receives the
            // caller's callback. Otherwise the caller's callback is passed to SavePlayerStateData
            // instead, so it is handed off exactly once.
            if (newLevel > prevLevel)
            {
                UnityEngine.Debug.Log("New level unlocked!");
                Singleton<FacebookManager>.Instance.LogFacebookEvent("LevelXP_" + newLevel);
                GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(
                       GameAnalyticsSDK.GAProgressionStatus.Complete,
                       "LevelXP",
                       newLevel);
                if (PlayerProfile.Instance.LevelUpCallback != null)
                {
                    PlayerProfile.Instance.LevelUpCallback(newLevel, lastRewards, callback, staminaToGive);
                    callbackWasTriggered = true;
                }
            }
            if (!callbackWasTriggered)
            {
                PlayerProfile.Instance.SavePlayerStateData(callback, save, null, false);
            }

            // Runs right after the save or level-up handling has been started, on every call.
            if (updateProfileLevelCallback != null)
            {
                updateProfileLevelCallback();
            }
        }

        /// <summary>
        /// Returns 0 when no slot is unlocked or when no team value is positive.
        /// </summary>
        public int GetBestTeamLevel()
        {
            int bestLevel = 0;
            for (int i = 0; i < TeamDataList.Count && i < PlayerInventory.Instance.LastUnlockedTeamSlot(); ++i)
            {
                int teamLevel = TeamDataList[i].GetValueAsInteger();
                if (teamLevel > bestLevel)
                {
                    bestLevel = teamLevel;
                }
            }
            return bestLevel;
        }

        /// <summary>
        /// bestTeam stays null when no unlocked team has a positive value, and in that case null is
        /// passed to GetAverageBikeLevelOfTeam.
        /// </summary>
        public int GetBestTeamBikeLevel()
        {
            int bestLevel = 0;
            TeamData bestTeam = null;
            for (int i = 0; i < TeamDataList.Count && i < PlayerInventory.Instance.LastUnlockedTeamSlot(); ++i)
            {
                int teamLevel = TeamDataList[i].GetValueAsInteger();
                if (teamLevel > bestLevel)
                {
                    bestLevel = teamLevel;
                    bestTeam = TeamDataList[i];
                }
            }
            return Selrolor.TdF.BikeManager.GetAverageBikeLevelOfTeam(bestTeam);
        }

        /// <summary>
        /// Applies any pending refill first so the ticket count is current. Returns zero when the
        /// tickets are full. Otherwise it is the refill interval minus the time since the last
        /// refill, floored at zero: with a 30-minute interval and 12 minutes elapsed, the result is
        /// 18 minutes.
        /// </summary>
        private TimeSpan GetTimeLeftForNextTourTicketTimeSpan()
        {
            CheckTourTicketRefill();
            if (_tourTickets == GameDataManager.Instance.TourTicketStaticData.MaxTickets)
            {
                return TimeSpan.Zero;
            }
            TimeSpan timeToNextTicket = TimeSpan.FromMinutes(GameDataManager.Instance.TourTicketStaticData.MinutesToRefill - ServerTime.Now.Subtract(TourTokenLastRefillTime).TotalMinutes);
            if (timeToNextTicket < TimeSpan.Zero)
            {
                timeToNextTicket = TimeSpan.Zero;
            }
            return timeToNextTicket;
        }

        public bool IsTickesFull()
        {
            return _tourTickets >= GameDataManager.Instance.TourTicketStaticData.MaxTickets;
        }
        /// <summary>
        /// Only Hours, Minutes and Seconds are formatted, so a span of a day or more shows just the
        /// remainder after whole days.
        /// </summary>
        public string GetTimeLeftForNextTourTicket()
        {
            TimeSpan timeToNextTicket = GetTimeLeftForNextTourTicketTimeSpan();
            return string.Format("{0:00}:{1:00}:{2:00}", timeToNextTicket.Hours, timeToNextTicket.Minutes, timeToNextTicket.Seconds);
        }

        /// <summary>
        /// Fraction of the current refill interval that has passed, or 1 when the tickets are full.
        /// With a 30-minute interval and 18 minutes left, it returns (30 - 18) / 30 = 0.4. An
        /// interval of 0 or less is treated as 1 to avoid dividing by zero.
        /// </summary>
        public float GetTicketsRefillTimePercentage()
        {
            if (_tourTickets >= GameDataManager.Instance.TourTicketStaticData.MaxTickets)
            {
                return 1f;
            }
            double timeLeft = GetTimeLeftForNextTourTicketTimeSpan().TotalMinutes;
            int totalToTake = GameDataManager.Instance.TourTicketStaticData.MinutesToRefill;
            if (totalToTake <= 0)
            {
                totalToTake = 1;
            }
            return (float)((totalToTake - timeLeft) / totalToTake);
        }

        /// <summary>
        /// Does nothing until server time is available.
        /// </summary>
        public void CheckTourTicketRefill()
        {
            if (ServerTime.IsUpdated)
            {
                if (TourTokenLastRefillTime == DateTime.MinValue)
                {
                    TourTokenLastRefillTime = ServerTime.Now;
                }
                double minutesSinceLastRefill = ServerTime.Now.Subtract(TourTokenLastRefillTime).TotalMinutes;
                // Whole elapsed intervals become tickets, and the refill time advances by exactly
                // those intervals so partial progress carries over. With 30-minute intervals, 75
                // minutes elapsed and 2 of 5 tickets, two tickets are added (giving 4), the time
                // moves forward 60 minutes, and 15 minutes carry into the next interval. When the
                // tickets are already full, neither the count nor the time changes.
                int toAdd = (int)(minutesSinceLastRefill / GameDataManager.Instance.TourTicketStaticData.MinutesToRefill);
                if (toAdd > 0 && _tourTickets < GameDataManager.Instance.TourTicketStaticData.MaxTickets)
                {
                    TourTokenLastRefillTime = TourTokenLastRefillTime.AddMinutes(GameDataManager.Instance.TourTicketStaticData.MinutesToRefill * toAdd);
                    _tourTickets += toAdd;
                    if (_tourTickets > GameDataManager.Instance.TourTicketStaticData.MaxTickets)
                    {
                        _tourTickets = GameDataManager.Instance.TourTicketStaticData.MaxTickets;
                    }
                }
                else if (toAdd < 0)
                {
                    TourTokenLastRefillTime = ServerTime.Now;
                }
            }
        }

        /// <summary>
        /// Without server time, nothing is consumed and nothing is saved.
        /// </summary>
        public void ConsumeTourTicket(int toConsume = 1, bool save = true)
        {
            CheckTourTicketRefill();
            int fullStaminaRefill = GameDataManager.Instance.TourTicketStaticData.MaxTickets;
            if (ServerTime.IsUpdated)
            {
                // Spending from a full count restarts the refill timer now, because
                // CheckTourTicketRefill does not advance the time while the tickets are full.
                if (_tourTickets == fullStaminaRefill)
                {
                    TourTokenLastRefillTime = ServerTime.Now;
                }
                _tourTickets -= toConsume;
                // The requested amount is reported here and to daily tasks even when clamping at
                // zero means fewer tickets were actually removed.
                Singleton<Selrolor.TdF.ServiceLocator>.Instance.PlayerBehaviour.StaminaSpent(toConsume);
                if (_tourTickets < 0)
                {
                    _tourTickets = 0;
                }
                GameDataManager.Instance.DailyTasksOfPlayer.HandleTask(DailyTaskType.SPENT_X_STAMINA, toConsume);
                PlayerProfile.Instance.SavePlayerStateData(null, save, null, false);
            }
        }

        /// <summary>
        /// Fills the tickets to MaxTickets and saves. Only after the save callback runs does it
        /// remove RefillPriceForB as the second currency argument and refresh the UI. The analytics
        /// sink events below are sent at once, without waiting for the save or the charge.
        /// </summary>
        public void RefillTourTickets()
        {
            _tourTickets = GameDataManager.Instance.TourTicketStaticData.MaxTickets;
            BoughtStaminaRefill = true;
            PlayerProfile.Instance.SavePlayerStateData(
                () =>
                {
                    PlayerInventory.Instance.RemoveCurrencies(
                        0,
                        GameDataManager.Instance.TourTicketStaticData.RefillPriceForB,
                        (result) =>
                        {
                            if (ScreenManager.Instance != null)
                            {
                                (ScreenManager.Instance as TDFScreenManager).refreshUI();
                            }
                        });
                }, true, null, false);
            // The currency name is sent as the "C_HARD" literal with its underscore removed. A
            // second event is added when IAPManager reports a recent in-game purchase.
            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "C_HARD".Replace("_", string.Empty), GameDataManager.Instance.TourTicketStaticData.RefillPriceForB, "Refill", "StaminaRefill");
            if (TdF.Shop.IAPManager.Instance.LastIAPMade30MinsAgoIngame())
            {
                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "C_HARD".Replace("_", string.Empty), GameDataManager.Instance.TourTicketStaticData.RefillPriceForB, "AfterIAP", "Refill");
            }
        }

        /// <summary>
        /// Adds without any upper or lower bound, so the count can exceed MaxTickets. The UI
        /// refresh runs after the save completes.
        /// </summary>
        public void RefillTourTickets(int amountOfTours)
        {
            _tourTickets = _tourTickets + amountOfTours;
            PlayerProfile.Instance.SavePlayerStateData(() =>
                {
                    (ScreenManager.Instance as TDFScreenManager).refreshUI();
                });
        }

        /// <summary>
        /// With clampToMax the result is capped at MaxTickets. Without it the result is floored at
        /// zero but has no cap. For example, 3 tickets plus 4 with a maximum of 5 gives 5 when
        /// clamped and 7 when not. The UI is refreshed before the save is requested.
        /// </summary>
        public void RefillTourTickets(int amountOfTours, bool clampToMax, System.Action callback, System.Action errorCallback = null)
        {
            if (clampToMax)
            {
                _tourTickets = UnityEngine.Mathf.Min(_tourTickets + amountOfTours, GameDataManager.Instance.TourTicketStaticData.MaxTickets);
            }
            else
            {
                _tourTickets = UnityEngine.Mathf.Max(_tourTickets + amountOfTours, 0);
            }
           
            (ScreenManager.Instance as TDFScreenManager).refreshUI();
            PlayerProfile.Instance.SavePlayerStateData(callback, true, errorCallback);
        }

        /// <summary>
        /// Computes DaysNotPlayed once, stamps the check time, may assign an A/B group, and always
        /// ends with a save.
        /// </summary>
        public void RefreshPlayerType()
        {
            if (PlayerProfile.Instance != null && PlayerProfile.Instance.GetProfile() != null)
            {
                if (PlayerProfile.Instance.GetProfile().Updated.HasValue)
                {
                    // A previously loaded PTypeDate takes priority over the profile's Updated date
                    // as the reference point.
                    if (lastPlayerTypeCheckDate == null)
                    {
                        lastPlayerTypeCheckDate = PlayerProfile.Instance.GetProfile().Updated;
                    }
                    if (DaysNotPlayed == -1)
                    {
                        // Whole days are truncated: a reference 3.7 days ago gives 3.
                        DaysNotPlayed = (lastPlayerTypeCheckDate != null) ? ((int)(ServerTime.Now - lastPlayerTypeCheckDate.Value).TotalDays) : 0;

                    }
                }
            }
            // Overwritten on every call, so the next session measures from this moment.
            lastPlayerTypeCheckDate = ServerTime.Now;
            if (TestGroupType == TestGroupType.NONE)
            {
                string gameVersionOnWhichProfileWasCreated = PlayerProfile.Instance.GetGameVersionOnWhichProfileWasCreated();
                // A group is assigned only to profiles whose creation version is null or equal to
                // the same literal written under "GameVersion". The split is 50/50 through
                // UnityEngine.Random, and the chosen group is reported as a design event.
                if (gameVersionOnWhichProfileWasCreated == null || gameVersionOnWhichProfileWasCreated.Equals("1.3.6"))
                {
                    if (UnityEngine.Random.Range(0f, 1f) < 0.5f)
                    {
                        TestGroupType = TestGroupType.TEST_GROUP_A;
                        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("ABTests:NewPlayerEnteringGroup:A");
                    }
                    else
                    {
                        TestGroupType = TestGroupType.TEST_GROUP_B;
                        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("ABTests:NewPlayerEnteringGroup:B");
                    }
                }
            }
            PlayerProfile.Instance.SavePlayerStateData();
        }

        /// <summary>
        /// Skipped entirely while the mandatory tutorial runs. Each of the two lists, regular and
        /// clan, starts at most one promotion per call: the first entry that both qualifies and
        /// starts successfully. Later entries are still evaluated but not started.
        /// </summary>
        public void CheckForPromotions(string exitingScreenName, PromotionWhenToStart when, bool playedCareer = false, bool debug = false)
        {
            if (TutorialController.IsMandatoryTutorialInProgress())
            {
                return;
            }
            bool shownSmthAlready = false;
            for (int i = 0; i < GameDataManager.Instance.PromotionsStaticDataList.Count; i++)
            {
                var data = GameDataManager.Instance.PromotionsStaticDataList[i];
                var lastDate = GameDataManager.Instance.PromotionHistory.GetLastPromotionDate(data.Type);
                if (Selrolor.FenvaLin.PromotionStaticData.ShouldPromotionBeStarted(data, exitingScreenName, when, lastDate, playedCareer, debug))
                {
                    if (!shownSmthAlready)
                    {
                        PromotionData promo = new PromotionData();
                        if (promo.StartPromotion(data.Id, false, false, false, debug))
                        {
                            StartPromotion(promo, data);
                            shownSmthAlready = true;
                        }
                    }
                }
            } // for all promotions

            shownSmthAlready = false;
            for (int i = 0; i < GameDataManager.Instance.ClanIAPPromotions.Count; i++)
            {
                var data = GameDataManager.Instance.ClanIAPPromotions[i];
                var lastDate = GameDataManager.Instance.PromotionHistory.GetLastPromotionDate(data.Type);
                if (Selrolor.FenvaLin.PromotionStaticData.ShouldPromotionBeStarted(data, exitingScreenName, when, lastDate, playedCareer, debug))
                {
                    if (!shownSmthAlready)
                    {
                        ClanIAPPromotionData promo = new ClanIAPPromotionData();
                        if (promo.StartPromotion(data.Id, false, false, false, debug))
                        {
                            StartPromotion(promo, data);
                            shownSmthAlready = true;
                        }
                    }
                }
            } // for all promotions
        }

        private static Action clanBonusShowAfterLogin = null;
        private static Action clanBonusShowAfterFtue = null;

        private static Action<bool> clanBonusShowAfterScanning = null;

        /// <summary>
        /// Adds the promotion and records it in PromotionHistory: marked as seen (flagged as clan
        /// when IAP_CLAN), the not-bought state reset, and the tier set to LowerTierId. The
        /// combined popup opens only for non-clan promotions whose id is not 205. The shop
        /// notification is refreshed and the state saved.
        /// </summary>
        private void StartPromotion(PromotionData promotionData, PromotionStaticData staticData)
        {
            CurrentPlayerPromotions.Add(promotionData);
            GameDataManager.Instance.PromotionHistory.SetGenericPromotionSeen(staticData.Type, promotionData.StaticData.Type == Selrolor.TdF.PromotionType.IAP_CLAN);
            GameDataManager.Instance.PromotionHistory.SetAmountOfTimePromotionNotBought(staticData.Type, false);
            GameDataManager.Instance.PromotionHistory.SetPlayerPromoTier(staticData.Type, staticData.LowerTierId);
            if (promotionData.StaticData.Type != Selrolor.TdF.PromotionType.IAP_CLAN && promotionData.StaticData.Id != 205)
            {
                ScreenManager.Instance.CombinedPromotionPopup.Setup(promotionData, false, false);
            }
            (ScreenManager.Instance as TDFScreenManager).topUI.ShowShopNotificationIfNeeded(false);
            PlayerProfile.Instance.SavePlayerStateData(null, true, null, false);
        }

        /// <summary>
        /// True if any current promotion that has static data is of a type PromotionHistory has not
        /// marked as seen.
        /// </summary>
        public bool WasAnyGenericPromotionNotSeen()
        {
            for (int i = 0; i < CurrentPlayerPromotions.Count; i++)
            {
                if (CurrentPlayerPromotions[i].StaticData != null)
                {
                    bool seen = GameDataManager.Instance.PromotionHistory.WasGenericPromotionSeen(CurrentPlayerPromotions[i].StaticData.Type);
                    if (seen == false)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Updates the streak on the GameDataManager's instance: a win after wins or zero adds one,
        /// a win after losses restarts at 1, a loss after losses or zero subtracts one, and a loss
        /// after wins restarts at -1. For example, 2 then a loss gives -1, and -3 then a win gives
        /// 1. ShouldBeSaved is not raised.
        /// </summary>
        public void HandleGameplay(bool won)
        {
            if (won)
            {
                if (GameDataManager.Instance.PlayerStateData.GameplaysInARow >= 0)
                {
                    GameDataManager.Instance.PlayerStateData.GameplaysInARow++;
                }
                else
                {
                    GameDataManager.Instance.PlayerStateData.GameplaysInARow = 1;
                }
            }
            else
            {
                if (GameDataManager.Instance.PlayerStateData.GameplaysInARow <= 0)
                {
                    GameDataManager.Instance.PlayerStateData.GameplaysInARow--;
                }
                else
                {
                    GameDataManager.Instance.PlayerStateData.GameplaysInARow = -1;
                }
            }
        }

    }
}
