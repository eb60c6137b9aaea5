/*
 * Serves the clan-versus-clan leaderboard by asking Playlive for clan scores starting at a given
 * position, and turns each score into a ClanScoreListElementData item. GetElementCount always
 * reports 0. The requested count is not passed to the server. On failure the list callback gets
 * null after an error popup.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Selrolor.UI;
using Selrolor.Playlive.Entities;
using Zenject;


namespace Selrolor.Social.Clans
{
    public class ClanVsClanLeaderboardFromPlaylive : IClanVsClanLeaderboardService
    {
		[Inject]
		IPopup Popup { get; set; }
		[Inject]
		ILocalizationService LocalizationService { get; set; }

        public void GetElementCount(Action<int> _onElementCountReceived)
        {
            _onElementCountReceived(0);
        }

        OnReceivedListCallback onReceivedClansScoresCallback;
        public void GetSomeElements(int _count, int _first, OnReceivedListCallback _listResultCallback)
        {
            // Only one callback is kept. A second call before the first reply replaces it, so both
            // replies go to the newer callback.
            onReceivedClansScoresCallback = _listResultCallback;
			PlayliveCoroutineHandler.Instance.StartCoroutine(PlayliveCoroutineHandler.Instance.GetSomeClansScoresFromPlaylive(_first, OnPlayliveClansScoresReceived));
        }

		void OnPlayliveClansScoresReceived(List<Score> _scores, int _first, bool _isSuccessful)
		{
			if(!_isSuccessful)
			{
				Popup.ShowAndLogError(LocalizationService.GetTranslationByKey((int)LocKey.CLANS_ERROR_SERVER_GETTING_CLANS_SCORES));
				if(onReceivedClansScoresCallback != null) onReceivedClansScoresCallback(null);
				return;
			}
			List<IGetNumber> _clansScoresList = new List<IGetNumber>();
			for(int i = 0; i < _scores.Count; i++)
			{
				// Only the value and rank come from each score; the two strings are empty and the
				// third argument is 0.
				_clansScoresList.Add(new ClanScoreListElementData(string.Empty, string.Empty, 0, Convert.ToInt32(_scores[i].Value), Convert.ToInt32(_scores[i].Rank)));
			}
			if(onReceivedClansScoresCallback != null)
			{
				onReceivedClansScoresCallback(_clansScoresList);
			}
		}

        public void GetSomeElements(int _count, int offset, int _first, OnReceivedListCallback _listResultCallback)
        {
            // The offset is dropped; the request uses only _first.
            GetSomeElements(_count, _first, _listResultCallback);
        }
    }
}
