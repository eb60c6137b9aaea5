/*
 * Fills a horizontally dragged panel with one card per career competition, and sends a card tap to
 * the competition screen. Build runs once per instance. It adds two spacer objects, then the cards
 * in ascending static order, then one trailing spacer. After that it initialises the dragged panel
 * and sizes it from the last card's preferred width. Each card button calls Redirect with that
 * card's competition id. Redirect stores the selection, loads progress and dynamic data through
 * nested callbacks, and only then changes to targetScreen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using System.Linq;
using TdF.Player;

public class CareersCardsList : MonoBehaviour
{
    public GameObject spacingPrefab;
    public GameObject cardPrefab;
    public RectTransform contentPanel;
    public RectTransform parentTransform;
    public List<CompetitionStepCardView> CareerStepsCards = new List<CompetitionStepCardView>();
    public AbstractScreen targetScreen;
    public DraggedPanel draggedPanel;

    List<Button> redirectButtons;
    /// <summary>
    /// Set on the first Build call, so later calls return at once instead of adding a second set of
    /// spacers and cards under parentTransform.
    /// </summary>
    bool built;

    public void Build()
    {
        if (built)
        {
            return;
        }
        built = true;

        float heightDeviceProportion = Globals.VIRTUAL_HEIGHT / Screen.height;
        int width = (int)(Screen.width * heightDeviceProportion);

        //order steps list
        Controller.Instance.InitCheck();
        // Cards are placed by their index in this sorted list, so a lower StaticData.Order value
        // gets a smaller x offset.
        List<CompetitionStateData> cards = GameDataManager.Instance.CareerStateData.CompetitionStateDataList.OrderBy(cs => cs.StaticData.Order).ToList();

        int totalSpaces = 0;
        // The two leading spacers and the trailing one are counted in totalSpaces, which is added
        // to the competition count when the container width is worked out below.
        var s1 = Instantiate(spacingPrefab, contentPanel.position, Quaternion.identity);
        s1.transform.SetParent(parentTransform, false);
        totalSpaces++;

        var s2 = Instantiate(spacingPrefab, contentPanel.position, Quaternion.identity);
        s2.transform.SetParent(parentTransform, false);
        totalSpaces++;

        for (int i = 0; i < cards.Count; ++i)
        {
            var cardObj = Instantiate(cardPrefab, contentPanel.position, Quaternion.identity);
            cardObj.transform.SetParent(parentTransform, false);
            RectTransform r = cardObj.GetComponentInChildren<RectTransform>();

            // Each card's x offset is its index times its rect width: with a 300-wide rect, the
            // third card (i = 2) sits at x = 600.
            cardObj.transform.localPosition = new Vector3(i * r.rect.width, 0, cardObj.transform.localPosition.z);
            CompetitionStepCardView card = cardObj.GetComponentInChildren<CompetitionStepCardView>();
            card.buildCard(cards[i]);
            // The id is copied into a local on each iteration so every listener captures its own
            // competition id rather than the shared loop variable i.
            int capturedId = cards[i].StaticData.CompetitionId;
            card.mainButton.onClick.AddListener(delegate
            {
                Redirect(capturedId);
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Career:Competition_" + capturedId);
            });
            CareerStepsCards.Add(card);
        }

        var s3 = Instantiate(spacingPrefab, contentPanel.position, Quaternion.identity);
        s3.transform.SetParent(parentTransform, false);
        totalSpaces++;
        //set container draggable
        draggedPanel.Init();
        draggedPanel.Build();

		// Width is the last card's preferred width times (static competition count + spacer
		// count). For example, 200 with 10 competitions and 3 spacers gives 2600. With no cards,
		// indexing Count - 1 throws.
		LayoutElement le = CareerStepsCards[CareerStepsCards.Count - 1].GetComponent<LayoutElement>();
        float localWidth = le.preferredWidth * (GameDataManager.Instance.CareerStaticData.Competitions.Count+ totalSpaces);
        draggedPanel.UpdateSizeContainer(localWidth);
    }

    public void Redirect(int competitionId)
    {
        // While the tutorial flag is set, a tap changes nothing. The flag is read again inside the
        // load callback, and if set by then the competition is reset to not started before the
        // screen change.
        if (TutorialController.OUTGAME_TUTORIAL_IV)
        {
            return;
        }

        GameDataManager.Instance.CareerStateData.SetSelectedCompetition(competitionId);
        GameDataManager.Instance.CareerStateData.InitInside();

        // Selection and InitInside happen first; the screen change waits until both the progress
        // request and the dynamic-data load have called back.
        PlayerProfile.Instance.PlayerProgress.GetLVL3ProgressData(competitionId, delegate(LVL3ProgressData LVL3ProgressData) {
            GameDataManager.Instance.CareerStateData.GetSelectedCompetition().LoadDynamicData(delegate {
                if (TutorialController.OUTGAME_TUTORIAL_IV) {
                    GameDataManager.Instance.CareerStateData.GetSelectedCompetition().SetAsNotStarted();
                }

                ScreenManager.Instance.Change(targetScreen);
            });
        });
    }

    public Vector3 GetPositionOfFirstCard(out float widthOfRectangle)
    {
        // Throws if Build has not created any card yet.
        return CareerStepsCards[0].GetSlotPosition(out widthOfRectangle);
    }
}
