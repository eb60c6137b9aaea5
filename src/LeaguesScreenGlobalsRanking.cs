/// <summary>
/// Shows a global leaderboard from a list of scores, reusing row objects between calls. Row i is
/// rebuilt from score i; new rows are instantiated when the list grows, and surplus rows are
/// destroyed when it shrinks. After a non-null call, rows matches scores in count. Null or empty
/// input shows the empty info.
/// </summary>
public class LeaguesScreenGlobalsRanking : UnityEngine.MonoBehaviour
{
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject rankingRowPrefab;
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject rankingRowsParent;
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject emptyRankingInfoParent;
    private System.Collections.Generic.List<RankingDetailContainer> rows = new System.Collections.Generic.List<RankingDetailContainer>();
    public void Refresh(System.Collections.Generic.List<Selrolor.Playlive.Entities.Score> scores)
    {
        // Empty info shows for null or no scores; with null, the existing rows are left as they
        // are.
        emptyRankingInfoParent.SetActive(scores == null || scores.Count <= 0);
        if (scores != null)
        {
            for (int i = 0; i < scores.Count; i++)
            {
                // A missing rank falls back to list position plus one, and a missing value to 0
                // points. For example, the third score with no rank shows 3.
                int rank = scores[i].Rank.HasValue ? scores[i].Rank.Value : i + 1;
                int points = scores[i].Value.HasValue ? scores[i].Value.Value : 0;
                Selrolor.Playlive.Entities.Profile profile = scores[i].Profile;
                System.Collections.Generic.IDictionary<string, object> properties = profile.Properties;
                string teamName = properties.ContainsKey("UniqueTeamName") ? properties["UniqueTeamName"].ToString() : "NoName";
                string facebookId = properties.ContainsKey("FacebookId") ? properties["FacebookId"].ToString() : null;
                string nationality = properties.ContainsKey("Nationality") ? properties["Nationality"].ToString() : null;
                // Jersey is parsed from the property's string form, and is -1 when absent.
                int jersey = properties.ContainsKey("Jersey") ? int.Parse(properties["Jersey"].ToString()) : -1;
                // The player's own row gets no rival data, and every other profile is wrapped as a
                // HeadToHeadRivalData.
                bool isPlayer = scores[i].ProfileId.Equals(Singleton<TdF.Player.PlayerProfile>.Instance.GetProfile().Id);
                HeadToHeadRivalData rivalData = isPlayer ? null : new HeadToHeadRivalData(profile, null, false, false);
                // Reuse an existing row at this index if there is one.
                if (rows.Count > i)
                {
                    rows[i].Build(i, rank, teamName, points, jersey, nationality, facebookId, rivalData, false);
                }
                else
                {
                    UnityEngine.GameObject rowObject = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(rankingRowPrefab, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity);
                    rowObject.transform.SetParent(rankingRowsParent.transform);
                    rowObject.transform.localScale = UnityEngine.Vector3.one;
                    rowObject.transform.localPosition = UnityEngine.Vector3.zero;
                    RankingDetailContainer row = rowObject.GetComponent<RankingDetailContainer>();
                    row.Build(i, rank, teamName, points, jersey, nationality, facebookId, rivalData, false);
                    rows.Add(row);
                }
            }
            // Extra rows are destroyed and their slots set to null, and then RemoveAll drops the
            // nulls. Removing by index inside the loop would shift the indices still to visit.
            if (rows.Count > scores.Count)
            {
                for (int i = scores.Count; i < rows.Count; i++)
                {
                    UnityEngine.Object.DestroyImmediate(rows[i].gameObject);
                    rows[i] = null;
                }
            }
            rows.RemoveAll((RankingDetailContainer r) => r == null);
        }
    }
}
