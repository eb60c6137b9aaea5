/*
 * Describes one shop pack read from a Playlive item's property dictionary, and draws the rewards
 * given when the pack is opened. The constructor fixes every setting once: display data,
 * visibility conditions, six league weights, eight speciality weights and a weighted table of
 * soft-currency amounts. GenerateCyclistRewardedSlow starts from the shop cyclists the player has
 * not bought and that no current promotion locks. It narrows them by league, then by type, using
 * two independent rolls in 0–100 against those weights, and then picks one at random. Soft
 * currency, bike parts and the visibility check in ConditionsMet each stand alone and read the
 * GameDataManager and PlayerInventory singletons directly.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Selrolor.Playlive.Entities;
using Selrolor.FenvaLin;
using Selrolor.TdF;

namespace TdF.ResourcesManagement
{
    /// <summary>
    /// Every property below has a private setter and is assigned only in the constructor. The
    /// pack's weights and reward table therefore stay fixed for the object's lifetime, and the
    /// filter methods can read them without coordination.
    /// </summary>
    public class ShopPackItem : InventoryItem
    {
        /// <summary>
        /// Minimum league a bought cyclist must have to count toward
        /// RequiredAmountOfOwnedCyclistsToSeePack. RarityConditionsMet compares it as an integer
        /// with &gt;=, so any league with a higher enum value also qualifies.
        /// </summary>
        public LeagueCategory RequiredLeagueOfOwnedCyclistsToSeePack;
        /// <summary>
        /// Number of qualifying bought cyclists needed before ConditionsMet returns true. It
        /// defaults to 0 when the item has no "Cond_amount" property.
        /// </summary>
        public uint RequiredAmountOfOwnedCyclistsToSeePack;

        /// <summary>
        /// Keys checked with ContainsKey fall back to a default when absent. Image, Pack_Type,
        /// Order, Bike_Parts, VisibleShop and all eight Specialty_ keys are read with no such
        /// check, so each item must carry them. Convert.ToUInt32 rejects values that are negative
        /// or not numeric.
        /// </summary>
        public ShopPackItem(Item _playliveItem) : base(_playliveItem)
        {
            NameLocId = _playliveItem.Content.Name;
            PackImageName = _playliveItem.Properties["Image"].ToString();
            // An absent "BlockTimer" means a blockage time of 0.
            BlockageTimer = _playliveItem.Properties.ContainsKey("BlockTimer") ? System.Convert.ToUInt32(_playliveItem.Properties["BlockTimer"]) : 0;
            RarityId = System.Convert.ToUInt32(_playliveItem.Properties["Pack_Type"]);
            OrderOnScreen = System.Convert.ToUInt32(_playliveItem.Properties["Order"]);
            MaxNumberOfBikeParts = System.Convert.ToUInt32(_playliveItem.Properties["Bike_Parts"]);
            // An absent "Cond_rarity" falls back to the enum value 1, and any stored number is
            // cast to LeagueCategory unchecked.
            RequiredLeagueOfOwnedCyclistsToSeePack = (LeagueCategory) (_playliveItem.Properties.ContainsKey("Cond_rarity") ? System.Convert.ToUInt32(_playliveItem.Properties["Cond_rarity"]) : 1);
            RequiredAmountOfOwnedCyclistsToSeePack = _playliveItem.Properties.ContainsKey("Cond_amount") ? System.Convert.ToUInt32(_playliveItem.Properties["Cond_amount"]) : 0;
            // League weights are compared against a roll in 0–100 as running totals, so they act
            // as percentages. A missing key gives 0, and a league with weight 0 is never bucketed
            // and so can never be drawn.
            BronzeCardProbability = _playliveItem.Properties.ContainsKey("Rarity_bronze") ? System.Convert.ToUInt32(_playliveItem.Properties["Rarity_bronze"]) : 0;
            SilverCardProbability = _playliveItem.Properties.ContainsKey("Rarity_silver") ? System.Convert.ToUInt32(_playliveItem.Properties["Rarity_silver"]) : 0;
            GoldCardProbability = _playliveItem.Properties.ContainsKey("Rarity_gold") ? System.Convert.ToUInt32(_playliveItem.Properties["Rarity_gold"]) : 0;
            PlatinumCardProbability = _playliveItem.Properties.ContainsKey("Rarity_platinum") ? System.Convert.ToUInt32(_playliveItem.Properties["Rarity_platinum"]) : 0;
            DiamondCardProbability = _playliveItem.Properties.ContainsKey("Rarity_diamond") ? System.Convert.ToUInt32(_playliveItem.Properties["Rarity_diamond"]) : 0;
            MasterCardProbability = _playliveItem.Properties.ContainsKey("Rarity_master") ? System.Convert.ToUInt32(_playliveItem.Properties["Rarity_master"]) : 0;
            // Speciality weights work like the league weights, cumulatively against a 0–100 roll,
            // but have no default and must be present.
            SprinterCardProbability = System.Convert.ToUInt32(_playliveItem.Properties["Specialty_sprinter"]);
            ClimberCardProbability = System.Convert.ToUInt32(_playliveItem.Properties["Specialty_climber"]);
            RoulerCardProbability = System.Convert.ToUInt32(_playliveItem.Properties["Specialty_rouler"]);
            BarouderCardProbability = System.Convert.ToUInt32(_playliveItem.Properties["Specialty_barouder"]);
            PuncherCardProbability = System.Convert.ToUInt32(_playliveItem.Properties["Specialty_puncher"]);
            DomestiqueCardProbability = System.Convert.ToUInt32(_playliveItem.Properties["Specialty_domestique"]);
            TimeTrialistCardProbability = System.Convert.ToUInt32(_playliveItem.Properties["Specialty_trialist"]);
            LeadOutManCardProbability = System.Convert.ToUInt32(_playliveItem.Properties["Specialty_leadout"]);
            SoftCurrencyRewards = new List<Vector2>();
            // Every key whose name contains "SoftCurrencyReward" as a substring contributes one
            // entry, so a pack can list several numbered keys. A value such as "500,30" becomes
            // Vector2(x = 500 amount, y = 30 weight). Values that do not split into exactly two
            // non-empty parts are skipped without error.
            foreach (System.Collections.Generic.KeyValuePair<string, object> element in _playliveItem.Properties)
            {
                if (element.Key.Contains("SoftCurrencyReward"))
                {
                    string[] reward = element.Value.ToString().Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                    if (reward.Length == 2)
                    {
                        SoftCurrencyRewards.Add(new Vector2(System.Convert.ToSingle(reward[0]), System.Convert.ToSingle(reward[1])));
                    }
                }
            }
            // Sorts ascending by amount, because GenerateSoftCurrencyReward walks the list in
            // order. The comparer rounds the difference, so 100 vs 250 gives -150 and 100 comes
            // first. Amounts less than 0.5 apart compare as equal.
            SoftCurrencyRewards.Sort((Vector2 x, Vector2 y) =>
            {
                return Mathf.RoundToInt(x.x - y.x);
            });
            // Only the exact value 1 makes the pack visible; 0, 2 or any other number hides it.
            VisibleInShop = System.Convert.ToUInt32(_playliveItem.Properties["VisibleShop"]) == 1;
            // IAPLabel stays null when the item has no "IAPLabel" property.
            if (_playliveItem.Properties.ContainsKey("IAPLabel"))
            {
                IAPLabel = _playliveItem.Properties["IAPLabel"].ToString();
            }
        }

        public string NameLocId { get; private set; }
        public string PackImageName { get; private set; }
        public uint BlockageTimer { get; private set; }
        public uint RarityId { get; private set; }
        public uint OrderOnScreen { get; private set; }
        public uint MaxNumberOfBikeParts { get; private set; }
        public uint BronzeCardProbability { get; private set; }
        public uint SilverCardProbability { get; private set; }
        public uint GoldCardProbability { get; private set; }
        public uint PlatinumCardProbability { get; private set; }
        public uint DiamondCardProbability { get; private set; }
        public uint MasterCardProbability { get; private set; }
        public uint SprinterCardProbability { get; private set; }
        public uint ClimberCardProbability { get; private set; }
        public uint RoulerCardProbability { get; private set; }
        public uint BarouderCardProbability { get; private set; }
        public uint PuncherCardProbability { get; private set; }
        public uint DomestiqueCardProbability { get; private set; }
        public uint TimeTrialistCardProbability { get; private set; }
        public uint LeadOutManCardProbability { get; private set; }
        public bool VisibleInShop { get; private set; }
        public string IAPLabel { get; private set; }

        /// <summary>
        /// Each entry is (x = amount, y = percentage weight), kept sorted by amount ascending from
        /// construction onward.
        /// </summary>
        public List<Vector2> SoftCurrencyRewards { get; private set; }

        /// <summary>
        /// Returns a random unowned, unpromoted shop cyclist shaped by the pack's league and
        /// speciality weights, or null when filtering leaves nobody. With
        /// searchInDifferentCategories true, an empty rolled league or type falls back to another
        /// non-empty one. With false, an empty rolled bucket ends in null. Each call rescans the
        /// full cyclist list and uses List.Contains lookups inside the FindAll predicate.
        /// </summary>
        public CyclistStaticData GenerateCyclistRewardedSlow(bool searchInDifferentCategories = true)
        {
            // Gathers, without duplicates, the cyclist ids locked by the player's current
            // promotions, so that a pack never hands out a cyclist a promotion is holding.
            List<int> cyclistsIdsInPromotions = new List<int>();
            for (int i = 0; i < GameDataManager.Instance.PlayerStateData.CurrentPlayerPromotions.Count; ++i)
            {
                PromotionData promotion = GameDataManager.Instance.PlayerStateData.CurrentPlayerPromotions[i];
                int cyclistIdInPromotion = promotion.GetCyclistIdThatPromotionLocks();
                if (!cyclistsIdsInPromotions.Contains(cyclistIdInPromotion))
                {
                    cyclistsIdsInPromotions.Add(cyclistIdInPromotion);
                }
            }

            // Both rolls are drawn up front and independently. Unity's float Random.Range includes
            // 100, so a roll of exactly 100 passes every threshold even when the weights sum to
            // 100. The rarity filter then falls back, and the speciality filter lands on
            // THE_LEAD_OUT_MAN.
            float rarityRandom = UnityEngine.Random.Range(0.0f, 100.0f);
            float specialityRandom = UnityEngine.Random.Range(0.0f, 100.0f);

            List<int> boughtCyclistsIds = Player.PlayerInventory.Instance.BoughtCyclistsIds;
            // Base pool: cyclists flagged AvailableInShop, minus those already bought and those
            // locked by promotions.
            var availableCyclists = GameDataManager.Instance.CyclistsStaticDataList.FindAll(cyclist => cyclist.AvailableInShop &&
                                                                                    !boughtCyclistsIds.Contains(cyclist.CyclistId) &&
                                                                                    !cyclistsIdsInPromotions.Contains(cyclist.CyclistId));
            // League goes first and type second. The speciality filter only sees the league bucket
            // chosen here, so the type roll cannot pull a cyclist from another league.
            availableCyclists = FilterAvailableCyclistsBasedOnRarity(availableCyclists, rarityRandom, searchInDifferentCategories);
            availableCyclists = FilterAvailableCyclistsBasedOnSpeciality(availableCyclists, specialityRandom, searchInDifferentCategories);
            if (availableCyclists.Count > 0)
            {
                // The integer Random.Range excludes its maximum, so every index from 0 to Count-1
                // is equally likely.
                return availableCyclists[UnityEngine.Random.Range(0, availableCyclists.Count)];
            }
            return null;
        }

        /// <summary>
        /// Ignores the pack's weights and returns a random bronze sprinter from the same unbought,
        /// unpromoted shop pool, or null if there is none.
        /// </summary>
        public CyclistStaticData ForceBronzeSprinter()
        {
            List<int> cyclistsIdsInPromotions = new List<int>();
            for (int i = 0; i < GameDataManager.Instance.PlayerStateData.CurrentPlayerPromotions.Count; ++i)
            {
                PromotionData promotion = GameDataManager.Instance.PlayerStateData.CurrentPlayerPromotions[i];
                int cyclistIdInPromotion = promotion.GetCyclistIdThatPromotionLocks();
                if (!cyclistsIdsInPromotions.Contains(cyclistIdInPromotion))
                {
                    cyclistsIdsInPromotions.Add(cyclistIdInPromotion);
                }
            }

            List<int> boughtCyclistsIds = Player.PlayerInventory.Instance.BoughtCyclistsIds;
            var availableCyclists = GameDataManager.Instance.CyclistsStaticDataList.FindAll(cyclist => cyclist.AvailableInShop &&
                                                                                    !boughtCyclistsIds.Contains(cyclist.CyclistId) &&
                                                                                    !cyclistsIdsInPromotions.Contains(cyclist.CyclistId) &&
                                                                                    cyclist.Type == CyclistType.SPRINTER &&
                                                                                    cyclist.LeagueLevel == LeagueCategory.BRONZE);
            if (availableCyclists.Count > 0)
            {
                float rarityRandom = UnityEngine.Random.Range(0.0f, 100.0f);
                // Maps the roll onto an index by rounding. With 5 candidates the index is round(4
                // × roll / 100): rolls below 12.5 give 0, rolls from 12.5 up to 37.5 give 1, and
                // so on. The first and last candidates therefore get half the chance of each
                // middle one. A roll of 40 gives round(1.6) = 2.
                int randomCyclistIndex = Mathf.RoundToInt((availableCyclists.Count - 1) * rarityRandom * 0.01f);
                // The roll stays within 0–100, so the index stays within range. If it ever did
                // not, the first candidate is returned instead.
                if (randomCyclistIndex >= 0 && randomCyclistIndex < availableCyclists.Count)
                {
                    return availableCyclists[randomCyclistIndex];
                }
                else
                {
                    return availableCyclists[0];
                }
            }
            return null;
        }

        /// <summary>
        /// Same selection as ForceBronzeSprinter, including the rounded index mapping, but limited
        /// to silver-league sprinters.
        /// </summary>
        public CyclistStaticData ForceSilverSprinter()
        {
            List<int> cyclistsIdsInPromotions = new List<int>();
            for (int i = 0; i < GameDataManager.Instance.PlayerStateData.CurrentPlayerPromotions.Count; ++i)
            {
                PromotionData promotion = GameDataManager.Instance.PlayerStateData.CurrentPlayerPromotions[i];
                int cyclistIdInPromotion = promotion.GetCyclistIdThatPromotionLocks();
                if (!cyclistsIdsInPromotions.Contains(cyclistIdInPromotion))
                {
                    cyclistsIdsInPromotions.Add(cyclistIdInPromotion);
                }
            }

            List<int> boughtCyclistsIds = Player.PlayerInventory.Instance.BoughtCyclistsIds;
            var availableCyclists = GameDataManager.Instance.CyclistsStaticDataList.FindAll(cyclist => cyclist.AvailableInShop &&
                                                                                    !boughtCyclistsIds.Contains(cyclist.CyclistId) &&
                                                                                    !cyclistsIdsInPromotions.Contains(cyclist.CyclistId) &&
                                                                                    cyclist.Type == CyclistType.SPRINTER &&
                                                                                    cyclist.LeagueLevel == LeagueCategory.SILVER);
            if (availableCyclists.Count > 0)
            {
                float rarityRandom = UnityEngine.Random.Range(0.0f, 100.0f);
                int randomCyclistIndex = Mathf.RoundToInt((availableCyclists.Count - 1) * rarityRandom * 0.01f);
                if (randomCyclistIndex >= 0 && randomCyclistIndex < availableCyclists.Count)
                {
                    return availableCyclists[randomCyclistIndex];
                }
                else
                {
                    return availableCyclists[0];
                }
            }
            return null;
        }

        /// <summary>
        /// Walks the amount-sorted table, adding up weights until the roll is reached. With (100,
        /// 60) and (500, 40), a roll of 45 gives 100 and a roll of 75 gives 500. The &lt;= test
        /// sends a roll exactly on a boundary to the earlier entry. If the table is empty, or its
        /// weights add up to less than the roll (weights totalling 90 and a roll of 95), the result
        /// is 0.
        /// </summary>
        public uint GenerateSoftCurrencyReward()
        {
            float probability = UnityEngine.Random.Range(0.0f, 100.0f);
            float current = 0.0f;
            uint res = 0;
            for (int i = 0; i < SoftCurrencyRewards.Count; ++i)
            {
                current += SoftCurrencyRewards[i].y;
                if (probability <= current)
                {
                    // The amount is rounded to the nearest integer before the cast to uint.
                    res = (uint) Mathf.RoundToInt(SoftCurrencyRewards[i].x);
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// Enumerable.Min throws when the sequence is empty, so this needs at least one reward
        /// entry. Each amount is truncated to uint, and an entry with weight 0 still counts as the
        /// minimum.
        /// </summary>
        public uint GetMinSoftCurrencyReward()
        {
            return SoftCurrencyRewards.Min(reward => (uint)reward.x);
        }

        public List<BikePartItemReward> GenerateBikePartsReward()
        {
            // Passes the pack's bike-part count, cast to int, together with int.MaxValue to
            // BikeManager, which produces the actual rewards.
            return Selrolor.TdF.BikeManager.RandomizeBikePartRewards((int) MaxNumberOfBikeParts, int.MaxValue);
        }

        /// <summary>
        /// True only when the given type's speciality weight is above zero. Types outside the eight
        /// listed, such as UNKNOWN, always give false.
        /// </summary>
        private bool IsCyclistSpecialityAvailable(CyclistType cyclistType)
        {
            return cyclistType == CyclistType.SPRINTER && SprinterCardProbability > 0 ||
            cyclistType == CyclistType.CLIMBER && ClimberCardProbability > 0 ||
            cyclistType == CyclistType.ROULEUR && RoulerCardProbability > 0 ||
            cyclistType == CyclistType.BAROUDEUR && BarouderCardProbability > 0 ||
            cyclistType == CyclistType.PUNCHER && PuncherCardProbability > 0 ||
            cyclistType == CyclistType.DOMESTIQUE && DomestiqueCardProbability > 0 ||
            cyclistType == CyclistType.TIME_TRIALIST && TimeTrialistCardProbability > 0 ||
            cyclistType == CyclistType.THE_LEAD_OUT_MAN && LeadOutManCardProbability > 0;
        }

        /// <summary>
        /// Buckets the candidates by league, keeping only cyclists whose type the pack can give and
        /// whose league has a non-zero weight; leagues outside the six listed are dropped. It then
        /// chooses one bucket with the rarity roll. Every list it returns is one of these buckets
        /// or a new empty list, so the speciality filter only ever receives cyclists of types with
        /// non-zero weight.
        /// </summary>
        private List<CyclistStaticData> FilterAvailableCyclistsBasedOnRarity(List<CyclistStaticData> availableCyclists, float rarityRandom, bool searchInDifferentCategories)
        {
            List<CyclistStaticData> cyclistsBronze = new List<CyclistStaticData>();
            List<CyclistStaticData> cyclistsSilver = new List<CyclistStaticData>();
            List<CyclistStaticData> cyclistsGold = new List<CyclistStaticData>();
            List<CyclistStaticData> cyclistsPlatinum = new List<CyclistStaticData>();
            List<CyclistStaticData> cyclistsDiamond = new List<CyclistStaticData>();
            List<CyclistStaticData> cyclistsMaster = new List<CyclistStaticData>();
            for (int i = 0; i < availableCyclists.Count; ++i)
            {
                // The speciality check happens here, during league bucketing. It makes the
                // fallback below skip a league whose only cyclists are of types this pack never
                // gives.
                if (IsCyclistSpecialityAvailable(availableCyclists[i].Type))
                {
                    switch (availableCyclists[i].LeagueLevel)
                    {
                        case LeagueCategory.BRONZE:
                            if (BronzeCardProbability > 0)
                            {
                                cyclistsBronze.Add(availableCyclists[i]);
                            }
                            break;
                        case LeagueCategory.SILVER:
                            if (SilverCardProbability > 0)
                            {
                                cyclistsSilver.Add(availableCyclists[i]);
                            }
                            break;
                        case LeagueCategory.GOLD:
                            if (GoldCardProbability > 0)
                            {
                                cyclistsGold.Add(availableCyclists[i]);
                            }
                            break;
                        case LeagueCategory.PLATINUM:
                            if (PlatinumCardProbability > 0)
                            {
                                cyclistsPlatinum.Add(availableCyclists[i]);
                            }
                            break;
                        case LeagueCategory.DIAMOND:
                            if (DiamondCardProbability > 0)
                            {
                                cyclistsDiamond.Add(availableCyclists[i]);
                            }
                            break;
                        case LeagueCategory.MASTER:
                            if (MasterCardProbability > 0)
                            {
                                cyclistsMaster.Add(availableCyclists[i]);
                            }
                            break;
                    }
                }
            }

            // True means fallback mode, where an empty or unrolled league is replaced by the
            // highest non-empty one. False means strict mode, which returns exactly the rolled
            // bucket.
            if (searchInDifferentCategories)
            {
                LeagueCategory selectedCategory = LeagueCategory.ANY;

                // The roll is compared against running totals. With Bronze 70, Silver 25 and Gold
                // 5, a roll of 80 is not under 70 but is under 95, giving Silver, and a roll of 97
                // is under 100, giving Gold. A roll at or above the total of all six weights
                // leaves ANY.
                if (rarityRandom < BronzeCardProbability)
                {
                    selectedCategory = LeagueCategory.BRONZE;
                }
                else if (rarityRandom < BronzeCardProbability + SilverCardProbability)
                {
                    selectedCategory = LeagueCategory.SILVER;
                }
                else if (rarityRandom < BronzeCardProbability + SilverCardProbability + GoldCardProbability)
                {
                    selectedCategory = LeagueCategory.GOLD;
                }
                else if (rarityRandom < BronzeCardProbability + SilverCardProbability + GoldCardProbability + PlatinumCardProbability)
                {
                    selectedCategory = LeagueCategory.PLATINUM;
                }
                else if (rarityRandom < BronzeCardProbability + SilverCardProbability + GoldCardProbability + PlatinumCardProbability + DiamondCardProbability)
                {
                    selectedCategory = LeagueCategory.DIAMOND;
                }
                else if (rarityRandom < BronzeCardProbability + SilverCardProbability + GoldCardProbability + PlatinumCardProbability + DiamondCardProbability + MasterCardProbability)
                {
                    selectedCategory = LeagueCategory.MASTER;
                }

                // If ANY was left, no case matches and this new empty list remains, which sends
                // control into the fallback.
                List<CyclistStaticData> selectedCategoryCyclists = new List<CyclistStaticData>();

                switch (selectedCategory)
                {
                    case LeagueCategory.BRONZE:
                        selectedCategoryCyclists = cyclistsBronze;
                        break;
                    case LeagueCategory.SILVER:
                        selectedCategoryCyclists = cyclistsSilver;
                        break;
                    case LeagueCategory.GOLD:
                        selectedCategoryCyclists = cyclistsGold;
                        break;
                    case LeagueCategory.PLATINUM:
                        selectedCategoryCyclists = cyclistsPlatinum;
                        break;
                    case LeagueCategory.DIAMOND:
                        selectedCategoryCyclists = cyclistsDiamond;
                        break;
                    case LeagueCategory.MASTER:
                        selectedCategoryCyclists = cyclistsMaster;
                        break;
                }

                // When the rolled league is empty, the fallback searches from Master down to
                // Bronze and returns the first non-empty bucket. It can therefore award a rarer
                // league than was rolled.
                if (selectedCategoryCyclists != null && selectedCategoryCyclists.Count > 0)
                {
                    return selectedCategoryCyclists;
                }
                else
                {
                    if (MasterCardProbability > 0 && cyclistsMaster != null && cyclistsMaster.Count > 0)
                    {
                        return cyclistsMaster;
                    }
                    else if (DiamondCardProbability > 0 && cyclistsDiamond != null && cyclistsDiamond.Count > 0)
                    {
                        return cyclistsDiamond;
                    }
                    else if (PlatinumCardProbability > 0 && cyclistsPlatinum != null && cyclistsPlatinum.Count > 0)
                    {
                        return cyclistsPlatinum;
                    }
                    else if (GoldCardProbability > 0 && cyclistsGold != null && cyclistsGold.Count > 0)
                    {
                        return cyclistsGold;
                    }
                    else if (SilverCardProbability > 0 && cyclistsSilver != null && cyclistsSilver.Count > 0)
                    {
                        return cyclistsSilver;
                    }
                    else if (BronzeCardProbability > 0 && cyclistsBronze != null && cyclistsBronze.Count > 0)
                    {
                        return cyclistsBronze;
                    }
                    else
                    {
                        // No league has a candidate, so the caller gets an empty list and ends
                        // with null.
                        return new List<CyclistStaticData>();
                    }
                }
            }
            else
            {
                // Strict mode uses the same running totals but returns the rolled bucket even when
                // it is empty. A roll past the total gives an empty list.
                if (rarityRandom < BronzeCardProbability)
                {
                    return cyclistsBronze;
                }
                else if (rarityRandom < BronzeCardProbability + SilverCardProbability)
                {
                    return cyclistsSilver;
                }
                else if (rarityRandom < BronzeCardProbability + SilverCardProbability + GoldCardProbability)
                {
                    return cyclistsGold;
                }
                else if (rarityRandom < BronzeCardProbability + SilverCardProbability + GoldCardProbability + PlatinumCardProbability)
                {
                    return cyclistsPlatinum;
                }
                else if (rarityRandom < BronzeCardProbability + SilverCardProbability + GoldCardProbability + PlatinumCardProbability + DiamondCardProbability)
                {
                    return cyclistsDiamond;
                }
                else if (rarityRandom < BronzeCardProbability + SilverCardProbability + GoldCardProbability + PlatinumCardProbability + DiamondCardProbability + MasterCardProbability)
                {
                    return cyclistsMaster;
                }
                else
                {
                    return new List<CyclistStaticData>();
                }
            }
        }

        /// <summary>
        /// Buckets the league-filtered cyclists by their eight types, then chooses one bucket with
        /// the speciality roll. Types outside the eight are dropped. Every cyclist here already has
        /// a type with non-zero weight, so only zero-weight types have empty buckets by design.
        /// </summary>
        private List<CyclistStaticData> FilterAvailableCyclistsBasedOnSpeciality(List<CyclistStaticData> availableCyclists, float specialityRandom, bool searchInDifferentCategories)
        {
            List<CyclistStaticData> sprinters = new List<CyclistStaticData>();
            List<CyclistStaticData> climbers = new List<CyclistStaticData>();
            List<CyclistStaticData> roulers = new List<CyclistStaticData>();
            List<CyclistStaticData> barouders = new List<CyclistStaticData>();
            List<CyclistStaticData> punchers = new List<CyclistStaticData>();
            List<CyclistStaticData> domestiques = new List<CyclistStaticData>();
            List<CyclistStaticData> timeTrialists = new List<CyclistStaticData>();
            List<CyclistStaticData> leadOutMen = new List<CyclistStaticData>();

            for (int i = 0; i < availableCyclists.Count; ++i)
            {
                switch (availableCyclists[i].Type)
                {
                    case CyclistType.SPRINTER:
                        sprinters.Add(availableCyclists[i]);
                        break;
                    case CyclistType.CLIMBER:
                        climbers.Add(availableCyclists[i]);
                        break;
                    case CyclistType.ROULEUR:
                        roulers.Add(availableCyclists[i]);
                        break;
                    case CyclistType.BAROUDEUR:
                        barouders.Add(availableCyclists[i]);
                        break;
                    case CyclistType.PUNCHER:
                        punchers.Add(availableCyclists[i]);
                        break;
                    case CyclistType.DOMESTIQUE:
                        domestiques.Add(availableCyclists[i]);
                        break;
                    case CyclistType.TIME_TRIALIST:
                        timeTrialists.Add(availableCyclists[i]);
                        break;
                    case CyclistType.THE_LEAD_OUT_MAN:
                        leadOutMen.Add(availableCyclists[i]);
                        break;
                }
            }
            if (searchInDifferentCategories)
            {
                // Running totals again. With Sprinter 50, Climber 30 and the other weights 0, a
                // roll of 85 passes 50 and 80, and the totals stay at 80, so it lands on
                // THE_LEAD_OUT_MAN. Unlike the league roll, a roll past every threshold never
                // yields "no category" here; it always selects the last type.
                CyclistType selectedCategory = (specialityRandom < SprinterCardProbability             ? CyclistType.SPRINTER :
                    (specialityRandom < SprinterCardProbability + ClimberCardProbability               ? CyclistType.CLIMBER :
                    (specialityRandom < SprinterCardProbability + ClimberCardProbability + RoulerCardProbability ? CyclistType.ROULEUR :
                    (specialityRandom < SprinterCardProbability + ClimberCardProbability + RoulerCardProbability + BarouderCardProbability    ? CyclistType.BAROUDEUR :
                    (specialityRandom < SprinterCardProbability + ClimberCardProbability + RoulerCardProbability + BarouderCardProbability + PuncherCardProbability ? CyclistType.PUNCHER :
                    (specialityRandom < SprinterCardProbability + ClimberCardProbability + RoulerCardProbability + BarouderCardProbability + PuncherCardProbability + DomestiqueCardProbability ? CyclistType.DOMESTIQUE :
                    (specialityRandom < SprinterCardProbability + ClimberCardProbability + RoulerCardProbability + BarouderCardProbability + PuncherCardProbability + DomestiqueCardProbability + TimeTrialistCardProbability ? CyclistType.TIME_TRIALIST :
                    CyclistType.THE_LEAD_OUT_MAN)))))));
                List<CyclistStaticData> selectedSpecialityCyclists;
                switch (selectedCategory)
                {
                    case CyclistType.SPRINTER:
                        selectedSpecialityCyclists = sprinters;
                        break;
                    case CyclistType.CLIMBER:
                        selectedSpecialityCyclists = climbers;
                        break;
                    case CyclistType.ROULEUR:
                        selectedSpecialityCyclists = roulers;
                        break;
                    case CyclistType.BAROUDEUR:
                        selectedSpecialityCyclists = barouders;
                        break;
                    case CyclistType.PUNCHER:
                        selectedSpecialityCyclists = punchers;
                        break;
                    case CyclistType.DOMESTIQUE:
                        selectedSpecialityCyclists = domestiques;
                        break;
                    case CyclistType.TIME_TRIALIST:
                        selectedSpecialityCyclists = timeTrialists;
                        break;
                    case CyclistType.THE_LEAD_OUT_MAN:
                        selectedSpecialityCyclists = leadOutMen;
                        break;
                    case CyclistType.UNKNOWN:
                    default:
                        selectedSpecialityCyclists = new List<CyclistStaticData>();
                        break;
                }

                // Falls back in a fixed type order, Sprinter first, regardless of weights. If
                // every bucket is empty, the empty leadOutMen list is returned and the caller
                // yields null.
                return (selectedSpecialityCyclists.Count > 0 ? selectedSpecialityCyclists :
                                (sprinters.Count > 0 ? sprinters :
                                (climbers.Count > 0 ? climbers :
                                (roulers.Count > 0 ? roulers :
                                (barouders.Count > 0 ? barouders :
                                (punchers.Count > 0 ? punchers :
                                (domestiques.Count > 0 ? domestiques :
                                (timeTrialists.Count > 0 ? timeTrialists : leadOutMen))))))));
            }
            else
            {
                // Strict mode returns the rolled type's bucket even if it is empty. Any roll past
                // the seventh running total selects leadOutMen.
                return (specialityRandom < SprinterCardProbability ? sprinters :
                        (specialityRandom < SprinterCardProbability + ClimberCardProbability ? climbers :
                        (specialityRandom < SprinterCardProbability + ClimberCardProbability + RoulerCardProbability ? roulers :
                        (specialityRandom < SprinterCardProbability + ClimberCardProbability + RoulerCardProbability + BarouderCardProbability ? barouders :
                        (specialityRandom < SprinterCardProbability + ClimberCardProbability + RoulerCardProbability + BarouderCardProbability + PuncherCardProbability ? punchers :
                        (specialityRandom < SprinterCardProbability + ClimberCardProbability + RoulerCardProbability + BarouderCardProbability + PuncherCardProbability + DomestiqueCardProbability ? domestiques :
                        (specialityRandom < SprinterCardProbability + ClimberCardProbability + RoulerCardProbability + BarouderCardProbability + PuncherCardProbability + DomestiqueCardProbability + TimeTrialistCardProbability ? timeTrialists :
                        leadOutMen)))))));
            }
        }

        /// <summary>
        /// Applies this pack's visibility condition by passing its league threshold and required
        /// count, both cast to int, to the shared static check.
        /// </summary>
        public bool ConditionsMet()
        {
            return RarityConditionsMet((int)RequiredLeagueOfOwnedCyclistsToSeePack, (int)RequiredAmountOfOwnedCyclistsToSeePack);
        }

        /// <summary>
        /// Counts cyclists in the full static list whose league value, as an integer, is at least
        /// requiredLeague and whose id is among the player's bought ids, and it stops as soon as
        /// the count reaches requiredAmount. The count only becomes 1 at the first match, so a
        /// requiredAmount of 0 or less still needs one qualifying cyclist. If the player owns none,
        /// the result is false. For example, requiredAmount 3 with 2 matches returns false.
        /// </summary>
        public static bool RarityConditionsMet(int requiredLeague, int requiredAmount)
        {
            int amount = 0;
            var playerCyclists = GameDataManager.Instance.CyclistsStaticDataList;
            for (int i = 0; i < playerCyclists.Count; ++i)
            {
                if ((int)playerCyclists[i].LeagueLevel >= requiredLeague && Player.PlayerInventory.Instance.BoughtCyclistsIds.Contains(playerCyclists[i].CyclistId))
                {
                    ++amount;
                    if (amount >= requiredAmount)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
