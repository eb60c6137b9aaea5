/// <summary>
/// Builds the scrollable list of head-to-head rivals from the playlive manager's current rivals
/// data, destroying and recreating every row on each Refresh. Rivals are sorted so that matches
/// where it is the player's turn come first. One spacer prefab goes before the first row of each of
/// the two groups. Each rival row is made from a prefab, parented under the scroll view and given
/// the start-game callback that Refresh stores.
/// </summary>
public class HeadToHeadLeaguesScreenRivals : UnityEngine.MonoBehaviour
{
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject yourTurnSpacingPrefab;
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject rivalTurnSpacingPrefab;
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject rivalElementPrefab;
    [UnityEngine.SerializeField]
    private UnityEngine.Transform scrollviewParent;
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject noRivalInfoText;
    /// <summary>
    /// Every object the last Refresh created, spacers and rival rows alike, so that the next
    /// Refresh can destroy them all.
    /// </summary>
    private System.Collections.Generic.List<UnityEngine.GameObject> rows = new System.Collections.Generic.List<UnityEngine.GameObject>();
    private System.Action<HeadToHeadRivalData> startGameCallback;
    private void Start()
    {
    }
    private void Update()
    {
    }
    public void Refresh(System.Action<HeadToHeadRivalData> _startGameCallback)
    {
        startGameCallback = _startGameCallback;
        for (int i = 0; i < rows.Count; i++)
        {
            // DestroyImmediate removes the old rows at once rather than at the end of the frame,
            // so they are gone before the new rows are added under the same parent.
            UnityEngine.Object.DestroyImmediate(rows[i]);
        }
        rows.Clear();
        System.Collections.Generic.List<HeadToHeadRivalData> rivals = Singleton<PlayliveManager>.Instance.GetCurrentRivalsData();
        // Player-turn matches get 10,000,000 subtracted from their key, which puts them ahead of
        // the rest, and within a group the sooner expiry sorts first. Example: a player-turn match
        // expiring in 3600 s gives -9,996,400, and a rival-turn match expiring in 60 s gives 60.
        rivals = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderBy(rivals, (HeadToHeadRivalData r) => (r.MatchData.IsPlayerTurn() ? -10000000 : 0) + (r.MatchData.ExpirationDate - ServerTime.Now).TotalSeconds));
        bool yourTurnSpacingAdded = false;
        bool rivalTurnSpacingAdded = false;
        for (int i = 0; i < rivals.Count; i++)
        {
            HeadToHeadRivalData rival = rivals[i];
            bool isPlayerTurn = rival.MatchData.IsPlayerTurn();
            // Because of the sort, this check and the next one each add a single spacer just
            // before the first row of their group.
            if (isPlayerTurn && !yourTurnSpacingAdded)
            {
                UnityEngine.GameObject spacing = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(yourTurnSpacingPrefab);
                AddObjectToScrollview(spacing);
                rows.Add(spacing);
                yourTurnSpacingAdded = true;
            }
            if (!isPlayerTurn && !rivalTurnSpacingAdded)
            {
                UnityEngine.GameObject spacing = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(rivalTurnSpacingPrefab);
                AddObjectToScrollview(spacing);
                rows.Add(spacing);
                rivalTurnSpacingAdded = true;
            }
            UnityEngine.GameObject element = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(rivalElementPrefab);
            AddObjectToScrollview(element);
            HeadToHeadLeaguesRivalRow row = element.GetComponent<HeadToHeadLeaguesRivalRow>();
            // The index passed is the rival's position in the sorted list, with spacers not
            // counted.
            row.Build(i, rivals[i], Singleton<TdF.Player.PlayerProfile>.Instance.GetFacebookId(), startGameCallback);
            rows.Add(row.gameObject);
        }
        // Any rival adds at least one spacer and one row, so the info text shows only when there
        // are no rivals.
        noRivalInfoText.SetActive(rows.Count <= 0);
    }
    private void AddObjectToScrollview(UnityEngine.GameObject go)
    {
        go.transform.SetParent(scrollviewParent);
        go.transform.localPosition = UnityEngine.Vector3.zero;
        go.transform.localScale = UnityEngine.Vector3.one;
    }
}
