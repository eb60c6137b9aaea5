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
}
