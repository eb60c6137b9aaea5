/*
 * Parses a levels spreadsheet, given as a list of row dictionaries, into per-level experience
 * thresholds, item rewards and stamina refill settings. It also records the levels that unlock
 * training slots, team slots and several features. Levels are 1-based in the data and in the
 * reward getters, while the arrays are 0-based. Team slot prices come from the item database
 * singleton.
 */
using System.Collections.Generic;
using static Helpers;
using Selrolor.Playlive.Entities;
using UnityEngine;

public class LevelStaticData
{
	/// <summary>
	/// Indexed by level − 1 and sized to the row count, so a "level" value below 1 or above the row
	/// count throws IndexOutOfRangeException.
	/// </summary>
	private int[] expRequiredForNextLevel;
	private int[] levelRequiredForTrainingSlots;
	private int[] levelRequiredForTeamSlots;
	private global::Selrolor.Playlive.Entities.ItemsCollection[] rewardsForLevels;
	/// <summary>
	/// These defaults apply when no row sets the matching flag. If several rows set it, the last
	/// row read wins.
	/// </summary>
	public int LevelRequiredForOneOnOne = 6;
	public int LevelRequiredForClubs = 8;
	public int LevelRequiredForStaff = 5;
	public int LevelRequiredForWeather = 6;
	public bool[] ShouldFullStaminaRefillHappen;
	public int[] HowManyStaminaToGive;

	public LevelStaticData(List<object> levelsSpreadsheet)
	{
		this.expRequiredForNextLevel = new int[levelsSpreadsheet.Count];
		// Each array has five entries. Index 0 is never written and stays 0, so the first slot
		// needs no level. Flagged rows fill indices 1 to 4 in spreadsheet order, and flags after
		// the fourth are ignored.
		this.levelRequiredForTrainingSlots = new int[5];
		this.levelRequiredForTeamSlots = new int[5];
		this.rewardsForLevels = new global::Selrolor.Playlive.Entities.ItemsCollection[levelsSpreadsheet.Count];
		this.ShouldFullStaminaRefillHappen = new bool[levelsSpreadsheet.Count];
		this.HowManyStaminaToGive = new int[levelsSpreadsheet.Count];
		int nextTrainingSlotIndex = 1;
		int nextTeamSlotIndex = 1;
		using (List<object>.Enumerator enumerator = levelsSpreadsheet.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				object row = enumerator.Current;
				Dictionary<string, object> dictionary = (Dictionary<string, object>)row;
				// Rows may come in any order because each one writes to its own index. The row
				// with level 1 writes index 0.
				int levelIndex = int.Parse(dictionary["level"].ToString()) - 1;
				this.expRequiredForNextLevel[levelIndex] = int.Parse(dictionary["points_req"].ToString());
				if (dictionary.ContainsKey("training_slot_reward") && int.Parse(dictionary["training_slot_reward"].ToString()) == 1 && nextTrainingSlotIndex < 5)
				{
					this.levelRequiredForTrainingSlots[nextTrainingSlotIndex] = levelIndex + 1;
					nextTrainingSlotIndex++;
				}
				if (dictionary.ContainsKey("team_slot_reward") && int.Parse(dictionary["team_slot_reward"].ToString()) == 1 && nextTeamSlotIndex < 5)
				{
					this.levelRequiredForTeamSlots[nextTeamSlotIndex] = levelIndex + 1;
					nextTeamSlotIndex++;
				}
				global::Selrolor.Playlive.Entities.ItemsCollection itemsCollection = new global::Selrolor.Playlive.Entities.ItemsCollection();
				string text = dictionary["playlive_items"].ToString();
				// The cell holds the body of a JSON object without braces, so "C_SOFT":100 becomes
				// {"C_SOFT":100} before parsing. Each value must parse as uint. A missing
				// "playlive_items" key throws KeyNotFoundException.
				text = "{" + text + "}";
				Dictionary<string, object> playliveItems = (Dictionary<string, object>)JSONUtility.DeserializeSingle(text);
				foreach (KeyValuePair<string, object> current in playliveItems)
				{
					itemsCollection.Add(current.Key, uint.Parse(current.Value.ToString()));
				}
				this.rewardsForLevels[levelIndex] = itemsCollection;
				if (dictionary.ContainsKey("ooo") && int.Parse(dictionary["ooo"].ToString()) == 1)
				{
					this.LevelRequiredForOneOnOne = levelIndex + 1;
				}
				if (dictionary.ContainsKey("club") && int.Parse(dictionary["club"].ToString()) == 1)
				{
					this.LevelRequiredForClubs = levelIndex + 1;
				}
				if (dictionary.ContainsKey("staff") && int.Parse(dictionary["staff"].ToString()) == 1)
				{
					this.LevelRequiredForStaff = levelIndex + 1;
				}
				if (dictionary.ContainsKey("weather") && int.Parse(dictionary["weather"].ToString()) == 1)
				{
					this.LevelRequiredForWeather = levelIndex + 1;
				}
				// With the refill flag, a refill_amount above 0 gives a partial refill of that
				// amount. A missing or non-positive amount marks a full refill. Without the flag,
				// both arrays stay false and 0 for that level.
				if (dictionary.ContainsKey("refill") && int.Parse(dictionary["refill"].ToString()) == 1)
				{
					if (dictionary.ContainsKey("refill_amount"))
					{
						this.HowManyStaminaToGive[levelIndex] = int.Parse(dictionary["refill_amount"].ToString());
					}
					this.ShouldFullStaminaRefillHappen[levelIndex] = (this.HowManyStaminaToGive[levelIndex] <= 0);
				}
			}
		}
	}

	public int[] ExpRequiredForNextLevel
	{
		get
		{
			return this.expRequiredForNextLevel;
		}
	}

	public int[] LevelsRequiredForTrainingSlots
	{
		get
		{
			return this.levelRequiredForTrainingSlots;
		}
	}

	public int[] LevelsRequiredForTeamSlots
	{
		get
		{
			return this.levelRequiredForTeamSlots;
		}
	}

	public global::Selrolor.Playlive.Entities.ItemsCollection[] RewardsForLevels
	{
		get
		{
			return this.rewardsForLevels;
		}
	}

	/// <summary>
	/// trainingSlotsNum is 1-based: 1 reads index 0, which is 0, and 2 reads the level of the first
	/// flagged row. Values outside 1..5 throw.
	/// </summary>
	public int GetLevelRequiredForTrainingSlots(int trainingSlotsNum)
	{
		return this.levelRequiredForTrainingSlots[trainingSlotsNum - 1];
	}

	/// <summary>
	/// Takes a 0-based index. An index out of range returns 0 instead of throwing, and index 0 also
	/// returns 0.
	/// </summary>
	public int GetPlayerLevelNeededToUnlockTeamSlot(int teamSlotIndex)
	{
		int result;
		if (teamSlotIndex >= 0 && teamSlotIndex < this.levelRequiredForTeamSlots.Length)
		{
			result = this.levelRequiredForTeamSlots[teamSlotIndex];
		}
		else
		{
			result = 0;
		}
		return result;
	}

	/// <summary>
	/// Bounds are checked against the five-entry level array, so the item database's team slot list
	/// needs at least five entries for indices 0..4.
	/// </summary>
	public int GetSoftCurrencyNeededToUnlockTeamSlot(int teamSlotIndex)
	{
		List<global::TdF.ResourcesManagement.InventoryItem> teamSlotsList = Singleton<global::TdF.ResourcesManagement.ItemDatabase>.Instance.GetTeamSlotsList();
		int result;
		if (teamSlotIndex >= 0 && teamSlotIndex < this.levelRequiredForTeamSlots.Length)
		{
			result = teamSlotsList[teamSlotIndex].GetSoftCurrencyPrice();
		}
		else
		{
			result = 0;
		}
		return result;
	}

	public int GetHardCurrencyNeededToUnlockTeamSlot(int teamSlotIndex)
	{
		List<global::TdF.ResourcesManagement.InventoryItem> teamSlotsList = Singleton<global::TdF.ResourcesManagement.ItemDatabase>.Instance.GetTeamSlotsList();
		int result;
		if (teamSlotIndex >= 0 && teamSlotIndex < this.levelRequiredForTeamSlots.Length)
		{
			result = teamSlotsList[teamSlotIndex].GetHardCurrencyPrice();
		}
		else
		{
			result = 0;
		}
		return result;
	}

	public int GetTrainingSlotRewardForLevel(int level)
	{
		return 0;
	}

	/// <summary>
	/// Tries "TeamSlot_1" through "TeamSlot_5" in order in the reward for that 1-based level and
	/// keeps the first nonzero amount. It reads through the GameDataManager singleton's
	/// LevelStaticData rather than this instance.
	/// </summary>
	public int GetTeamSlotRewardForLevel(int level)
	{
		uint teamSlotReward = 0u;
		for (int i = 1; i <= 5; i++)
		{
			if (teamSlotReward == 0u)
			{
				Singleton<GameDataManager>.Instance.LevelStaticData.RewardsForLevels[level - 1].TryGetValue("TeamSlot_" + i, out teamSlotReward);
			}
		}
		return (int)teamSlotReward;
	}

	/// <summary>
	/// level is 1-based. Returns the "C_SOFT" amount, or 0 when the key is absent, cast from uint
	/// to int.
	/// </summary>
	public int GetSoftCurrencyRewardForLevel(int level)
	{
		uint softCurrencyReward = 0u;
		this.RewardsForLevels[level - 1].TryGetValue("C_SOFT", out softCurrencyReward);
		return (int)softCurrencyReward;
	}

	/// <summary>
	/// Same lookup as the soft currency getter, using the "C_HARD" key.
	/// </summary>
	public int GetHardCurrencyRewardForLevel(int level)
	{
		uint hardCurrencyReward = 0u;
		this.RewardsForLevels[level - 1].TryGetValue("C_HARD", out hardCurrencyReward);
		return (int)hardCurrencyReward;
	}
}
