using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The team panel that slides in over the hub: the team's riders and their replacement list.
/// Screens where the team can't be changed disable it.
/// </summary>
public class TeamSelectionWidget : MonoBehaviour
{
    [SerializeField] private RectTransform parent;
    [SerializeField] private TeamController teamController;
    [SerializeField] private GameObject boostersGlow;

    private bool isOpened;
    private bool isVisible = true;
    private Vector2 targetPosParent;
    private float animationTimer;
    private bool animationFinished = true;

    public bool IsOpened
    {
        get { return isOpened; }
    }

    public bool IsVisible
    {
        get { return isVisible; }
    }

    public bool InReplace
    {
        get { return teamController != null && teamController.inReplace; }
    }

    void Update()
    {
        // Eases towards the target for 2 seconds at most, then snaps to it and hides if closed.
        if (!animationFinished)
        {
            animationTimer -= Time.deltaTime;
            if (animationTimer <= 0f)
            {
                parent.anchoredPosition = targetPosParent;
                animationFinished = true;
                gameObject.SetActive(isOpened);
            }
            else
            {
                parent.anchoredPosition += (targetPosParent - parent.anchoredPosition) * Time.deltaTime * 5f;
            }
        }
    }

    public void OpenClicked()
    {
        Show(!isOpened);
    }

    public void CloseClicked()
    {
        Show(false);
    }

    /// <summary>
    /// Back leaves the replacement list first, then closes the panel.
    /// </summary>
    public void HandleBackButton()
    {
        if (InReplace)
        {
            teamController.ToTeamManagment(false);
        }
        else
        {
            Show(false);
        }
    }

    public void DisableWidget(bool value = true)
    {
        isVisible = !value;
        if (!isVisible && isOpened)
        {
            Show(false);
        }
    }

    public void FullRefresh()
    {
        if (teamController != null && teamController.Built)
        {
            teamController.FullRefresh();
        }
    }

    public void HideCards()
    {
        teamController.HideCards();
    }

    public void Animate()
    {
        teamController.Animate();
    }

    /// <summary>
    /// The tutorial opens the panel on the team itself; with glowFirstCard the first rider glows.
    /// </summary>
    public void SetupStateForTutorial(bool glowFirstCard = false)
    {
        teamController.ToTeamManagment(true);
        teamController.GlowCardOnSlot(0, glowFirstCard);
    }

    public void ShowBoostersGlow(bool show)
    {
        if (boostersGlow != null)
        {
            boostersGlow.SetActive(show);
        }
    }

    public Vector3 GetPositionOfFirstCyclist(out float widthOfRectangle)
    {
        widthOfRectangle = 0f;
        if (teamController != null && teamController.cardList != null && teamController.cardList.Length > 0)
        {
            return teamController.cardList[0].GetCardPosition(out widthOfRectangle);
        }
        return Vector3.zero;
    }

    public Vector3 GetPositionOfCyclistInReplacementController(CyclistStaticData csd, out float widthOfRectangle)
    {
        widthOfRectangle = 0f;
        if (csd == null || teamController == null || teamController.replacmentController == null || teamController.replacmentController.scroller == null)
        {
            return Vector3.zero;
        }
        List<GameObject> cards = teamController.replacmentController.scroller.cardPrefabList;
        for (int i = 0; cards != null && i < cards.Count; i++)
        {
            CyclistCardView card = cards[i].GetComponent<CyclistCardView>();
            if (card != null && card.Shown && card.cyclistModel != null && card.cyclistModel.StaticData.CyclistId == csd.CyclistId)
            {
                return card.GetCardPosition(out widthOfRectangle);
            }
        }
        return Vector3.zero;
    }

    private void Show(bool show)
    {
        isOpened = show;
        // Kept active during the slide-out so Update can finish it.
        gameObject.SetActive(true);
        // Off screen to the right when closed; 4000 is wider than any screen.
        targetPosParent = show ? Vector2.zero : new Vector2(4000f, 0f);
        animationTimer = 2f;
        animationFinished = false;
        if (show)
        {
            FullRefresh();
        }
    }
}
