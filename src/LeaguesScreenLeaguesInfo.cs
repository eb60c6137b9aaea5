/*
 * Lists every league from the static league info list, last entry first. It flags which league the
 * player's points reach next and which one they would be placed in next season. Entry views are
 * instantiated on the first Refresh and reused afterwards while their count equals the list's
 * count.
 */
using Selrolor.Playlive.Entities;
using System.Collections.Generic;
using TdF.Localization;
using TMPro;
using UnityEngine;

public class LeaguesScreenLeaguesInfo : MonoBehaviour {
    [SerializeField]
    private GameObject leagueInfoPrefab;
    [SerializeField]
    private GameObject leagueInfoParent;
    [SerializeField]
    private TextMeshProUGUI titleLabel;

    private List<LeagueInfoUI> leagueInfos = new List<LeagueInfoUI>();


    /// <summary>
    /// Called to refresh the content
    /// </summary>
    public void Refresh(League playerLeague, int currentPlayerPoints) {
        // The {1} placeholder in the title is replaced with the player's current points.
        titleLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_LEAGUE_INFO_TITLE").Replace("{1}", currentPlayerPoints.ToString());

        if(GameDataManager.Instance.LeagueInfoList != null) {
            League nextLeagueToJoin = PlayliveLeaguesManager.GetNextPlayerLeagueToReach(GameDataManager.Instance.LeagueInfoList, currentPlayerPoints);
            League nextLeagueCurrentSeason = PlayliveLeaguesManager.GetPlayerLeagueNextSeason(GameDataManager.Instance.LeagueInfoList, currentPlayerPoints);

            // Iterates from the last league down; when reusing, view index is Count - 1 - i. With
            // 4 leagues, i = 3 uses view 0 and i = 0 uses view 3.
            for (int i = GameDataManager.Instance.LeagueInfoList.Count - 1; i >= 0; i--) {
                LeagueInfoUI leagueInfoUI = null;
                if (leagueInfos.Count == GameDataManager.Instance.LeagueInfoList.Count) {
                    leagueInfoUI = leagueInfos[GameDataManager.Instance.LeagueInfoList.Count - 1 - i];
                }
                else {
                    GameObject auxLeagueInfoGo = Instantiate(leagueInfoPrefab, Vector3.zero, Quaternion.identity);
                    auxLeagueInfoGo.transform.SetParent(leagueInfoParent.transform);
                    auxLeagueInfoGo.transform.localPosition = Vector3.zero;
                    auxLeagueInfoGo.transform.localScale = Vector3.one;
                    leagueInfoUI = auxLeagueInfoGo.GetComponent<LeagueInfoUI>();

                    leagueInfos.Add(leagueInfoUI);
                }


                // Leagues are matched by MinRating rather than by reference. The player's league
                // is passed as its MinRating, or -1 when the player has no league.
                leagueInfoUI.Setup(GameDataManager.Instance.LeagueInfoList[i], playerLeague != null ? playerLeague.MinRating : -1, currentPlayerPoints,
                    nextLeagueToJoin != null && nextLeagueToJoin.MinRating == GameDataManager.Instance.LeagueInfoList[i].MinRating,
                    nextLeagueCurrentSeason != null && nextLeagueCurrentSeason.MinRating == GameDataManager.Instance.LeagueInfoList[i].MinRating);
            }
        }

    }
}
