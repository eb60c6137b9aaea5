/*
 * Shows one card per configured nationality and marks the team's current one. A tap saves the
 * choice in the player state, updates the cards and hands control back to TeamController.
 */
using System.Collections.Generic;
using UnityEngine;
using TdF.Player;

/// <summary>
/// The nationality picker of the team screen: one flag card per nationality; tapping a card makes
/// it the team's nationality and returns to team management.
/// </summary>
public class FlagSelectionScreen : MonoBehaviour
{
    [SerializeField] private TeamController teamController;
    [SerializeField] private FlagCardView cardPrefab;
    [SerializeField] private RectTransform cardsParent;
    [SerializeField] private List<string> nationalities = new List<string>();

    private readonly List<FlagCardView> cards = new List<FlagCardView>();

    private void OnEnable()
    {
        // A team with no nationality yet is passed to the cards as the empty string.
        string current = Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamNationality ?? string.Empty;
        // Cards are built only on the first enable. Later enables just refresh them for the
        // current nationality.
        if (cards.Count == 0 && cardPrefab != null)
        {
            foreach (string nationality in nationalities)
            {
                FlagCardView card = Instantiate(cardPrefab, cardsParent, false);
                card.BuildCard(nationality, current, FlagSelected);
                cards.Add(card);
            }
        }
        foreach (FlagCardView card in cards)
        {
            card.Refresh(current);
        }
    }

    private void FlagSelected(string nationality)
    {
        Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamNationality = nationality;
        foreach (FlagCardView card in cards)
        {
            card.Refresh(nationality);
        }
        // Without a controller the choice is still saved and shown, but the screen does not switch
        // back.
        if (teamController != null)
        {
            teamController.ChangeFlagButton(nationality);
            teamController.ToTeamManagment(false);
        }
    }
}
