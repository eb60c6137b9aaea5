using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Selrolor.TdF
{
	/// <summary>
	/// A club event: its stage, weather and tab picture; when it runs, its cost and its pack
	/// rewards come from the base class.
	/// </summary>
	public class ClanEventStaticData : EventStaticDataWithPackRewards
	{
		public string EventName;
		public long StageEtapeId;
		public int WeatherId;
		public WeatherConfigStaticData WeatherConfigReference;
		public string TabBGLink;
		public List<ClanEventsStageConfigStaticData> StagesEtapeId = new List<ClanEventsStageConfigStaticData>();

		private string _eventNameLocalized;
		/// <summary>
		/// Names beginning with "ID_" are localization keys; anything else is shown as written.
		/// </summary>
		public string EventNameLocalized
		{
			get
			{
				if (_eventNameLocalized == null)
				{
					_eventNameLocalized = EventName != null && EventName.StartsWith("ID_") ? global::TdF.Localization.LocalizationManager.Instance.GetLocalizedString(EventName) : EventName;
				}
				return _eventNameLocalized;
			}
		}

		/// <summary>
		/// Downloads the picture at link into the image; a failed download leaves the image as it is.
		/// </summary>
		public static void LoadImage(Image image, string link)
		{
			if (image != null && !string.IsNullOrEmpty(link))
			{
				image.StartCoroutine(LoadImageCoroutine(image, link));
			}
		}

		private static IEnumerator LoadImageCoroutine(Image image, string link)
		{
			using (UnityWebRequest request = UnityWebRequest.Get(link))
			{
				yield return request.SendWebRequest();
				if (image != null && !request.isNetworkError && !request.isHttpError && request.downloadHandler != null && request.downloadHandler.data != null)
				{
					var texture = new Texture2D(2, 2);
					if (texture.LoadImage(request.downloadHandler.data))
					{
						image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
					}
				}
			}
		}
	}

	/// <summary>
	/// One stage of a club event, in order: its stage and weather, and what a win or a loss there
	/// gives.
	/// </summary>
	public class ClanEventsStageConfigStaticData
	{
		public long StageId;
		public float StageDifficultyOverrider = 1f;
		public int WeatherId;
		public WeatherConfigStaticData WeatherConfigReference;
		public ClanEventGameplayRewardData RewardsForWinning = new ClanEventGameplayRewardData();
		public ClanEventGameplayRewardData RewardsForFailing = new ClanEventGameplayRewardData();
	}
}
