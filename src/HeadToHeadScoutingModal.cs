/// <summary>
/// Fills and opens a modal that compares the player's team with a rival's team, showing team value,
/// average bike level and cyclist cards side by side. Each number is coloured better, worse or
/// default against its counterpart. OrderCyclists lines both rosters up by cyclist type so that
/// each index pairs cyclists of the same type where it can. The comparison images at each index
/// then show whether the player's cyclist has the higher overall value. Card views are created on
/// the first Setup and rebuilt in place on later calls.
/// </summary>
public class HeadToHeadScoutingModal : AbstractModalController
{
    [UnityEngine.SerializeField]
    private TMPro.TextMeshProUGUI titleLabel;
    [UnityEngine.SerializeField]
    private TMPro.TextMeshProUGUI myTeamName;
    [UnityEngine.SerializeField]
    private TMPro.TextMeshProUGUI theirTeamName;
    [UnityEngine.SerializeField]
    private TMPro.TextMeshProUGUI myTeamValueLabel;
    [UnityEngine.SerializeField]
    private TMPro.TextMeshProUGUI theirTeamValueLabel;
    [UnityEngine.SerializeField]
    private UnityEngine.Transform myTeamCardsParent;
    [UnityEngine.SerializeField]
    private UnityEngine.Transform theirTeamCardsParent;
    [UnityEngine.SerializeField]
    private TMPro.TextMeshProUGUI myBikeValueLabel;
    [UnityEngine.SerializeField]
    private TMPro.TextMeshProUGUI theirBikeValueLabel;
    [UnityEngine.SerializeField]
    private System.Collections.Generic.List<UnityEngine.UI.Image> comparisonBetter;
    [UnityEngine.SerializeField]
    private System.Collections.Generic.List<UnityEngine.UI.Image> comparisonWorse;
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject cyclistCardPrefab;
    [UnityEngine.SerializeField]
    private UnityEngine.Color betterColor;
    [UnityEngine.SerializeField]
    private UnityEngine.Color worseColor;
    [UnityEngine.SerializeField]
    private UnityEngine.Color defaultColor;
    /// <summary>
    /// Card views created on the first Setup, kept in display order and rebuilt in place by later
    /// Setup calls instead of being instantiated again.
    /// </summary>
    private System.Collections.Generic.List<CyclistCardView> instantiatedPlayerCyclistCards = new System.Collections.Generic.List<CyclistCardView>();
    private System.Collections.Generic.List<CyclistCardView> instantiatedRivalCyclistCards = new System.Collections.Generic.List<CyclistCardView>();
    public void Setup(TeamData playerTeam, HeadToHeadRivalData rival)
    {
        // All three are required, and if any is null the modal is not opened and the cause is only
        // logged.
        if (playerTeam != null && rival != null && rival.Team != null)
        {
            titleLabel.text = Singleton<TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_HEAD_TO_HEAD_SCOUTING_POPUP_TITLE").Replace("{1}", rival.Name);
            myTeamName.text = Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamName;
            theirTeamName.text = rival.Name;
            myTeamValueLabel.text = playerTeam.GetValueAsInteger().ToString();
            theirTeamValueLabel.text = rival.Team.GetValueAsInteger().ToString();
            // Equal values take defaultColor; otherwise the higher side gets betterColor and the
            // lower side worseColor. Example: 120 against 115 colours this label better and the
            // rival's label worse.
            myTeamValueLabel.color = playerTeam.GetValueAsInteger() > rival.Team.GetValueAsInteger() ? betterColor : playerTeam.GetValueAsInteger() < rival.Team.GetValueAsInteger() ? worseColor : defaultColor;
            theirTeamValueLabel.color = playerTeam.GetValueAsInteger() < rival.Team.GetValueAsInteger() ? betterColor : playerTeam.GetValueAsInteger() > rival.Team.GetValueAsInteger() ? worseColor : defaultColor;
            int myBikeLevel = Selrolor.TdF.BikeManager.GetAverageBikeLevelOfTeam(playerTeam);
            int theirBikeLevel = Selrolor.TdF.BikeManager.GetAverageBikeLevelOfTeam(rival.Team);
            myBikeValueLabel.text = myBikeLevel.ToString();
            theirBikeValueLabel.text = theirBikeLevel.ToString();
            // The same three-way colouring as the team values, applied to the average bike levels.
            myBikeValueLabel.color = myBikeLevel > theirBikeLevel ? betterColor : myBikeLevel < theirBikeLevel ? worseColor : defaultColor;
            theirBikeValueLabel.color = myBikeLevel < theirBikeLevel ? betterColor : myBikeLevel > theirBikeLevel ? worseColor : defaultColor;
            // Ordering each team against the other makes the type-matched part of both lists the
            // same length, so index i holds cyclists of the same type on both sides.
            System.Collections.Generic.List<CyclistData> myCyclists = OrderCyclists(playerTeam.Cyclists, rival.Team.Cyclists);
            System.Collections.Generic.List<CyclistData> theirCyclists = OrderCyclists(rival.Team.Cyclists, playerTeam.Cyclists);
            // Cards are instantiated when either cache is empty, as on the first Setup; otherwise
            // the existing cards at the same indices are rebuilt with the new data.
            bool instantiateCards = instantiatedPlayerCyclistCards.Count <= 0 || instantiatedRivalCyclistCards.Count <= 0;
            for (int i = 0; i < myCyclists.Count; i++)
            {
                if (instantiateCards)
                {
                    instantiatedPlayerCyclistCards.Add(InstantiateCyclistCard(myTeamCardsParent, cyclistCardPrefab, myCyclists[i], true));
                }
                else
                {
                    SetCyclistDataInCard(instantiatedPlayerCyclistCards[i], myCyclists[i], true);
                }
            }
            for (int i = 0; i < theirCyclists.Count; i++)
            {
                if (instantiateCards)
                {
                    instantiatedRivalCyclistCards.Add(InstantiateCyclistCard(theirTeamCardsParent, cyclistCardPrefab, theirCyclists[i], false));
                }
                else
                {
                    SetCyclistDataInCard(instantiatedRivalCyclistCards[i], theirCyclists[i], false);
                }
            }
            // Stops at the shortest of the four lists, so extra cyclists or extra images are left
            // unchanged.
            for (int i = 0; i < myCyclists.Count && i < theirCyclists.Count && i < comparisonBetter.Count && i < comparisonWorse.Count; i++)
            {
                // A tie counts as not better and shows the worse marker.
                bool isBetter = myCyclists[i].GetOverallValue() > theirCyclists[i].GetOverallValue();
                // Only one marker per index is visible: green for better, red otherwise, with the
                // other one set to clear.
                comparisonBetter[i].color = isBetter ? new UnityEngine.Color(0f, 1f, 0.21f) : UnityEngine.Color.clear;
                comparisonWorse[i].color = isBetter ? UnityEngine.Color.clear : new UnityEngine.Color(1f, 0.14f, 0.14f);
            }
            Open();
        }
        else
        {
            UnityEngine.Debug.LogError("PlayerTeam is: " + (playerTeam != null ? "ok" : "null"));
            UnityEngine.Debug.LogError("Rival is: " + (rival != null ? "ok" : "null"));
            UnityEngine.Debug.LogError("Rival team is: " + (rival != null && rival.Team != null ? "ok" : "null"));
        }
    }
    private CyclistCardView InstantiateCyclistCard(UnityEngine.Transform parent, UnityEngine.GameObject prefab, CyclistData data, bool isPlayerCyclist)
    {
        UnityEngine.GameObject cardObject = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(prefab);
        cardObject.transform.SetParent(parent);
        Helpers.ResetAnchorsPositionAndSize(cardObject.GetComponent<UnityEngine.RectTransform>());
        CyclistCardView cardView = cardObject.GetComponent<CyclistCardView>();
        SetCyclistDataInCard(cardView, data, isPlayerCyclist);
        return cardView;
    }
    private void SetCyclistDataInCard(CyclistCardView cardView, CyclistData data, bool isPlayerCyclist)
    {
        // The scouting flag is set before buildCard, and states are hidden before updateState
        // runs, so reused cards go through the same steps as new ones.
        cardView.IsForScoutingPopup = true;
        cardView.buildCard(data, isPlayerCyclist);
        cardView.HideAllStates();
        cardView.updateState();
    }
    /// <summary>
    /// Walks cyclist types in enum declaration order. For each type both teams have, it adds this
    /// team's best cyclists of that type by overall value, as many as the smaller of the two
    /// counts. Example: with three climbers here and two in the other team, the two best climbers
    /// are added and the third is left for the fill loop.
    /// </summary>
    private System.Collections.Generic.List<CyclistData> OrderCyclists(System.Collections.Generic.List<CyclistData> team, System.Collections.Generic.List<CyclistData> otherTeam)
    {
        System.Collections.Generic.List<CyclistData> returnedList = new System.Collections.Generic.List<CyclistData>();
        foreach (CyclistType type in System.Enum.GetValues(typeof(CyclistType)))
        {
            System.Collections.Generic.List<CyclistData> teamOfType = team.FindAll((CyclistData c) => c.StaticData.Type == type);
            System.Collections.Generic.List<CyclistData> otherTeamOfType = otherTeam.FindAll((CyclistData c) => c.StaticData.Type == type);
            if (teamOfType.Count > 0 && otherTeamOfType.Count > 0)
            {
                int count = UnityEngine.Mathf.Min(teamOfType.Count, otherTeamOfType.Count);
                teamOfType = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderByDescending(teamOfType, (CyclistData c) => c.GetOverallValue()));
                for (int i = 0; i < count; i++)
                {
                    returnedList.Add(teamOfType[i]);
                }
            }
        }
        // Appends the cyclists not yet picked, in roster order, until the result is as long as the
        // team.
        while (returnedList.Count < team.Count)
        {
            returnedList.Add(team.Find((CyclistData c) => !returnedList.Contains(c)));
        }
        return returnedList;
    }
    /// <summary>
    /// Overrides the transition to call Disable directly, and both parameters are ignored.
    /// </summary>
    public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, System.Collections.Generic.List<System.Action> callbacks = null)
    {
        Disable();
    }
    /// <summary>
    /// Closes through the base controller's onConfirm.
    /// </summary>
    public void CustomClose()
    {
        onConfirm();
    }
}
