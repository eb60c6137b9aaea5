using UnityEngine;

/// <summary>
/// The riders' bikes as cards; a tap on a card opens the upgrade of that bike or claims it.
/// </summary>
public class BikeUpgradesManagementController : RiderSelectionFilters
{
    public override void Awake()
    {
        showBikeCards = true;
        base.Awake();
    }

    protected override bool buildCard(int cardID, int dataID)
    {
        cardList[cardID].IsForBikeUpgrade = true;
        return base.buildCard(cardID, dataID);
    }
}
