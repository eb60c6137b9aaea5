/*
 * Serializable data for bike-parts events: a pack holding a count for each bike-part level from 2
 * to 10 plus its image names, and a stage config. The stage config resolves its weather at
 * construction from GameDataManager's list.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Selrolor.TdF
{
	[Serializable]
	public class BikePartsEventPackStaticData
	{
		public string PackId;

		public int BikePartsLvl2;

		public int BikePartsLvl3;

		public int BikePartsLvl4;

		public int BikePartsLvl5;

		public int BikePartsLvl6;

		public int BikePartsLvl7;

		public int BikePartsLvl8;

		public int BikePartsLvl9;

		public int BikePartsLvl10;

		public string ImageName;

		public string ImageBundleName;
	}

	[Serializable]
	public class BikePartsEventsStageConfigStaticData
	{
		public long StageId;

		public float StageDifficultyOverrider;

		public int WeatherId;

		public WeatherConfigStaticData WeatherConfigReference;

		public BikePartsEventsStageConfigStaticData(long _stageId, float _stageDifficultyOverrider, int _weatherId)
		{
			StageId = _stageId;
			StageDifficultyOverrider = _stageDifficultyOverrider;
			WeatherId = _weatherId;

			// Finds the weather whose id matches. If none matches and the list has entries, the
			// first entry is used; an empty list leaves the reference null.
			WeatherConfigReference =
				Singleton<GameDataManager>.Instance.WeatherConfigStaticDataList.Find(w => w.WeatherId == WeatherId);

			if (WeatherConfigReference == null && Singleton<GameDataManager>.Instance.WeatherConfigStaticDataList != null &&
			    Singleton<GameDataManager>.Instance.WeatherConfigStaticDataList.Count > 0)
			{
				WeatherConfigReference = Singleton<GameDataManager>.Instance.WeatherConfigStaticDataList[0];
			}
		}
	}
}
