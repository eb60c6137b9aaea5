/*
 * Daily reward contract keyed by day number. It covers per-day extra reward slots, the current
 * reward day, two debug helpers, and JSON save and load in string or dictionary form.
 */
using UnityEngine;
using Selrolor.Playlive.Services;

namespace Selrolor.TdF {
	using System.Collections.Generic;
	public interface IDailyRewardService
	{
		/// <summary>
		/// Sets the extra reward slot for one day; the getters below read it back per day.
		/// </summary>
		void SetExtraRewardForDay(int day, int extraRewardSlotId);
		int GetExtraRewardForDay(int day);
		int GetExtraRewardSelectedSlotForDay(int day);
		DailyExtraRewardData GetExtraRewardDataForDay(int day);

		void PushRewardsADay_DEBUG();
		void Reset_DEBUG();

		int GetCurrentDailyRewardDay();

		#region ISavedData
		string SaveToJSON();
		Dictionary<string, object> SaveToJSONObject();
		void LoadFromJSON(string json);
		void LoadFromJSONObject(object json);
		#endregion
	}
}
