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

    /// <summary>
    /// Where the card of the rider stands, with its width as a fraction of the screen; zero when
    /// the rider is not on the page shown.
    /// </summary>
    public Vector3 GetPositionOfCyclist(CyclistStaticData csd, out float widthOfRectangle)
    {
        widthOfRectangle = 0f;
        if (cardList != null && csd != null)
        {
            CyclistCardView card = cardList.Find(c => c.Shown && c.cyclistModel != null && c.cyclistModel.StaticData.CyclistId == csd.CyclistId);
            if (card != null)
            {
                return card.GetCardPosition(out widthOfRectangle);
            }
        }
        return Vector3.zero;
    }
}
