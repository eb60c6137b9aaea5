/*
 * Drives a scrolling list of cyclist cards used to pick replacements for a team, on top of the
 * card paging and filtering in its base class. It keeps the team being edited and marks cards
 * whose cyclist is already in that team as not replaceable. It highlights the cyclist selected in
 * teamController and the cyclists that controller currently holds. It can also overlay a busy
 * state on cyclists engaged in a tour. Card taps go to selectedCardID, which passes owned cyclists
 * to teamController.setCyclistToChange. Most refresh methods call ApplyBusyState for each card
 * after resetting it, so the busy overlay is reapplied on each redraw while showBusy is set.
 */
using DG.Tweening;
using Selrolor.FenvaLin;
using System;
using UnityEngine;
using UnityEngine.UI;
using Zenject;



public class ReplacementController : RiderSelectionFilters
{
    public TeamController teamController;
    public TeamData currentTeamData;
    /// <summary>
    /// Set by ShowCyclistsInBusy and HideCyclistsInBusy, and read by ApplyBusyState on every card
    /// refresh.
    /// </summary>
    bool showBusy = false;

    /// <summary>
    /// Passing true only logs an error. Either way the current card page is rebuilt.
    /// </summary>
    internal void setCardsToTrainingMode(bool trainingStat)
    {
        if (trainingStat == true)
        {
            Debug.LogError("ReplacementController::setCardsToTrainingMode - no support for training anymore!");
        }

        updateCardPage();
    }

    /// <summary>
    /// Morale selection clears team membership marks; career mode uses the selected competition's
    /// team, and other modes, or career mode with no competition selected, index the player's team
    /// list by ID.
    /// </summary>
    internal void setCurrentTeam(int currentTeamID, bool isForCareer = false, bool forMoraleSelect = false)
    {
        if (forMoraleSelect)
        {
            currentTeamData = null;
            updateCurrentTeam(null);
        }
        else
        {
            if (isForCareer && GameDataManager.Instance.CareerStateData.GetSelectedCompetition() != null)
            {
                currentTeamData = GameDataManager.Instance.CareerStateData.GetSelectedCompetition().PlayerTeam;
            }
            else
            {
                // currentTeamID is used as a list index here, so it must be a valid position in
                // TeamDataList.
                currentTeamData = GameDataManager.Instance.PlayerStateData.TeamDataList[currentTeamID];
            }
                

            updateCurrentTeam(currentTeamData);
        }
    }

    public override void updateCardPage()
    {
        base.updateCardPage();

        // Team marks are reapplied after the base class rebuilds the page, but only once
        // initialized is set and a team is set. With no team, the base rebuild's card state is
        // left as it is.
        if (initialized && currentTeamData != null)
        {
            updateCurrentTeam(currentTeamData);
        }
    }

    protected override bool buildCard(int cardID, int dataID)
    {       
        if (base.buildCard(cardID, dataID))
        {
            // The cyclist ID is copied into a local so the click closure keeps this card's ID
            // instead of reading currentCyclistsData at click time. Existing listeners are removed
            // first so a reused card does not also fire for the cyclist it showed before.
            int catchId = currentCyclistsData[dataID].StaticData.CyclistId;
            cardList[cardID].actionButton.onClick.RemoveAllListeners();
            cardList[cardID].actionButton.onClick.AddListener(delegate ()
            {
                selectedCardID(catchId);
            });

            ApplyBusyState(cardID);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Marks each card whose cyclist ID appears in locked as not allowed. The busy overlay is
    /// applied to every card, locked or not. Returns early when no cards have been created yet.
    /// </summary>
    internal void UpdateLocked(int[] locked)
    {
        if (cardList == null)
        {
            return;
        }                
        for (int i = 0; i < cardList.Count; i++)
        {
            foreach (var id in locked)
            {
                if (cardList[i] != null && cardList[i].cyclistModel!=null && cardList[i].cyclistModel.StaticData.CyclistId == id)
                {
                    cardList[i].notAllowedState();
                }
            }

            ApplyBusyState(i);
        }
    }

    internal void ApplyBusyState(int i)
    {
        // Only adds the busy overlay and never clears it itself. Hiding depends on whatever card
        // refresh runs before this call.
        if (showBusy && cardList[i].cyclistModel != null && cardList[i].cyclistModel.IsBusyWithTour())
        {
            cardList[i].ShowBusy();
        }
    }

    internal void ShowCyclistsInBusy()
    {
        showBusy = true;
        updateCards();
    }

    internal void HideCyclistsInBusy()
    {
        showBusy = false;
        updateCards();
    }

    /// <summary>
    /// Looks up the tapped ID in currentCyclistsData and acts only if the player owns that cyclist.
    /// It then reports whether the cyclist is already in currentTeamData; this is false when no
    /// team is set, as in morale selection.
    /// </summary>
    void selectedCardID(int id)
    {
        bool inCurrentTeam = false;
        CyclistData c1 = null;
        foreach (CyclistData c in currentCyclistsData)
        {
            if (c.StaticData.CyclistId == id)
            {
                c1 = c;
                break;
            }
        }

        if (c1 != null && Singleton<TdF.Player.PlayerInventory>.Instance.BoughtCyclistsIds.Contains(c1.StaticData.CyclistId))
        {
            for (int i = 0; currentTeamData != null && i < currentTeamData.Cyclists.Count; i++)
            {
                if (currentTeamData.Cyclists[i].StaticData.CyclistId == c1.StaticData.CyclistId)
                {
                    inCurrentTeam = true;
                    break;
                }
            }

            teamController.setCyclistToChange(c1, inCurrentTeam);
        }
    }

    internal void updateSelectedCard()
    {
        if (teamController != null && teamController.currenteSelectedCyclist != null)
        {
            for (int i = 0; i < cardList.Count; i++)
            {
                // A card is highlighted if it holds the cyclist selected in teamController or any
                // cyclist in GetCurrentCyclists(); all other cards lose the highlight. Example:
                // with cyclist 7 selected and cyclists 3 and 9 current, the cards for 3, 7 and 9
                // are highlighted.
                if (cardList[i].cyclistModel != null &&
                    (cardList[i].cyclistModel.StaticData.CyclistId == teamController.currenteSelectedCyclist.StaticData.CyclistId ||
                    teamController.GetCurrentCyclists().Find((c) => { return c.StaticData.CyclistId == cardList[i].cyclistModel.StaticData.CyclistId; }) != null))
                {
                    cardList[i].setSelectedState();
                }
                else
                {
                    cardList[i].removeSelectedState();
                }

                ApplyBusyState(i);
            }
        }
    }

    internal void removeSelectedCard()
    {
        // Clears highlights only while teamController has a selected cyclist. Otherwise the cards
        // are left untouched.
        if (teamController != null && teamController.currenteSelectedCyclist != null)
        {
            for (int i = 0; i < cardList.Count; i++)
            {
                cardList[i].removeSelectedState();
                ApplyBusyState(i);
            }
        }
    }

    internal void updateCards()
    {
        //If cyclist card is using then we see that the card's data have been updated (changed level or in team...)
        if (cardList != null)
        {
            for (int i = 0; i < cardList.Count; i++)
            {
                cardList[i].update();
                ApplyBusyState(i);
            }

            // Selection highlights are recomputed after every card has been refreshed.
            updateSelectedCard();
        }
    }

    /// <summary>
    /// Resets every card to replaceable and not in the team, then flips both flags for cards whose
    /// cyclist ID is in teamData. Passing null, as morale selection does, leaves all cards
    /// replaceable. updateState then redraws each card from its flags before the busy overlay and
    /// the highlights are reapplied.
    /// </summary>
    internal void updateCurrentTeam(TeamData teamData)
    {
       for (int i = 0; i < cardList.Count; i++)
        {
            cardList[i].repleceable = true;
            cardList[i].inCurrentTeam = false;

            if (teamData!=null && cardList[i].cyclistModel != null)
            {
                for (int j = 0; j < teamData.Cyclists.Count; j++)
                {
                    if (teamData.Cyclists[j].StaticData.CyclistId == cardList[i].cyclistModel.StaticData.CyclistId)
                    {
                        cardList[i].repleceable = false;
                        cardList[i].inCurrentTeam = true;
                    }
                }
            }

            cardList[i].updateState();
            ApplyBusyState(i);
        }

        updateSelectedCard();
    }

    public void ForceStartScroller()
    {
        scroller.ForceStart();
    }

    public void ResetCurrentSideScroll()
    {
        scroller.currentSideScroll = 0;
    }
}
