using UnityEngine;

/// <summary>
/// The training tab: the player's riders as cards in training mode; a tap on a card trains the
/// rider or claims the finished training.
/// </summary>
public class TrainingController : RiderSelectionFilters
{
    protected override bool buildCard(int cardID, int dataID)
    {
        cardList[cardID].IsForTraining = true;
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
