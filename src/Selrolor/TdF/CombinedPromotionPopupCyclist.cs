/*
 * Builds the cyclist card for a promotion and supplies the description's cyclist and team names.
 * Setup replaces any earlier card, creates CyclistData from the static entry that matches
 * CyclistIdDataToGive, and has CombinedPromotionInShop build a card with the promotion's training
 * data. It then picks a team name seeded from the promotion and writes {1} and {2} through the
 * callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF
{
	public class CombinedPromotionPopupCyclist : MonoBehaviour
	{
		[SerializeField] private GameObject cyclistPromotionParent;
		[SerializeField] private GameObject cardParent;
		[SerializeField] private GameObject cyclistCardPrefab;
		private CyclistCardView cyclistCardView;

		public void Setup(PromotionData promotionData, Action<int, string> fillDescriptionParam, bool changeAspectRatio = false)
		{
			cyclistPromotionParent.SetActive(true);

			if(cyclistCardView != null)
			{
				// DestroyImmediate removes the old card at once, so a repeated Setup leaves only
				// one card under cardParent.
				GameObject.DestroyImmediate(cyclistCardView.gameObject);
			}

			// Create new cyclist card.
			CyclistData cyclistData = new CyclistData(GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == promotionData.CyclistIdDataToGive), null);

			cyclistCardView = CombinedPromotionInShop.SetupCyclistCardWithSpecificTrainingLevel(cyclistCardPrefab, cardParent,  cyclistData, promotionData.CyclistTrainingData);

			string teamName = string.Empty;
			// A list of more than 25 teams is cut to its first 22 entries before a team is picked.
			List<TeamStaticData> teamsList = GameDataManager.Instance.TeamsStaticDataList != null && GameDataManager.Instance.TeamsStaticDataList.Count > 25
				? GameDataManager.Instance.TeamsStaticDataList.GetRange(0, 22) : GameDataManager.Instance.TeamsStaticDataList;
			if(teamsList != null && teamsList.Count > 0)
			{
				// The seed is the cyclist id plus the end time's day of month, so one promotion
				// keeps picking the same team. For example, id 40 ending on day 7 seeds 47.
				UnityEngine.Random.InitState(cyclistData.StaticData.CyclistId + promotionData.PromotionEndTime.Day);
				int correctIndex = UnityEngine.Random.Range(0, teamsList.Count - 1);
				if(correctIndex >= 0 && correctIndex < teamsList.Count)
				{
					teamName = teamsList[correctIndex].Name;
				}
			}

			if(changeAspectRatio)
			{
				AspectRatioFitter aspectRatioFitter = cyclistCardView.transform.GetComponent<AspectRatioFitter>();
				if(aspectRatioFitter != null)
				{
					aspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
				}
			}

			if(fillDescriptionParam != null)
			{
				fillDescriptionParam.Invoke(1, cyclistData.StaticData.Name);
				fillDescriptionParam.Invoke(2, teamName);
			}
		}
	}
}
