/*
 * Fills one row of a player XP level table. Setup writes the level, the points needed and four
 * reward amounts into labels, and shows only the reward groups whose amount is positive. It then
 * colours the labels and a striped background by whether the level is reached. Every field is
 * assigned in the Inspector, and Setup uses each one without a null check.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PlayerProfileXPLevelInfo : MonoBehaviour
{
    #region level colors	
    /// <summary>
    /// Colours come in reached and not reached pairs; the two background colours of each pair
    /// alternate by row index to stripe the table.
    /// </summary>
    [SerializeField]
    private Color levelReachedLabelsColor;
    [SerializeField]
    private Color levelNotReachedLabelsColor;
    [SerializeField]
    private Color levelReachedBackgroundColor1;
    [SerializeField]
    private Color levelReachedBackgroundColor2;
    [SerializeField]
    private Color levelNotReachedBackgroundColor1;
    [SerializeField]
    private Color levelNotReachedBackgroundColor2;

    #endregion

    [SerializeField]
    private TextMeshProUGUI levelLabel;
    [SerializeField]
    private TextMeshProUGUI pointsNeededLabel;
    [SerializeField]
    private TextMeshProUGUI trainingRewardRewardLabel;
    [SerializeField]
    private TextMeshProUGUI teamSlotRewardLabel;
    [SerializeField]
    private TextMeshProUGUI softCurrencyRewardLabel;
    [SerializeField]
    private TextMeshProUGUI hardCurrencyRewardLabel;
    [SerializeField]
    private GameObject trainingSlotRewardParent;
    [SerializeField]
    private GameObject teamSlotRewardParent;
    [SerializeField]
    private GameObject softCurrencyRewardParent;
    [SerializeField]
    private GameObject hardCurrencyRewardParent;
    [SerializeField]
    private GameObject emptyRewardParent;
    [SerializeField]
    private Image background;

    /// <summary>
    /// Index only picks the stripe colour: index 4 gives Color1 and index 5 gives Color2. Every
    /// label, visibility flag and colour is overwritten on each call, so one row can be set up
    /// again with new data.
    /// </summary>
    public void Setup(int index, int level, int pointsNeeded, int trainingSlotReward, int teamSlotReward, int softCurrencyReward, int hardCurrencyReward, bool isReached)
    {
        levelLabel.text = level.ToString();
        pointsNeededLabel.text = pointsNeeded.ToString();

        // Slot rewards get a plus sign, so 2 shows as "+2"; currency amounts show as bare numbers.
        trainingRewardRewardLabel.text = "+" + trainingSlotReward.ToString();
        teamSlotRewardLabel.text = "+" + teamSlotReward.ToString();
        softCurrencyRewardLabel.text = softCurrencyReward.ToString();
        hardCurrencyRewardLabel.text = hardCurrencyReward.ToString();

        // A group shows only for values strictly above zero, so 0 or a negative value hides it.
        trainingSlotRewardParent.gameObject.SetActive(trainingSlotReward > 0);
        teamSlotRewardParent.gameObject.SetActive(teamSlotReward > 0);
        softCurrencyRewardParent.gameObject.SetActive(softCurrencyReward > 0);
        hardCurrencyRewardParent.gameObject.SetActive(hardCurrencyReward > 0);
        // The placeholder depends only on the training and team slot rewards: a level with only
        // 100 soft currency shows both the currency group and the placeholder.
        emptyRewardParent.gameObject.SetActive((trainingSlotReward <= 0) && !(teamSlotReward > 0));

        // Both branches set the same background and six label colours, so a reused row switching
        // between states is fully recoloured.
        if (isReached)
        {
            background.color = index % 2 == 0 ? levelReachedBackgroundColor1 : levelReachedBackgroundColor2;

            #region level indicators colors
            levelLabel.color = levelReachedLabelsColor;
            pointsNeededLabel.color = levelReachedLabelsColor;
            trainingRewardRewardLabel.color = levelReachedLabelsColor;
            teamSlotRewardLabel.color = levelReachedLabelsColor;
            softCurrencyRewardLabel.color = levelReachedLabelsColor;
            hardCurrencyRewardLabel.color = levelReachedLabelsColor;
            #endregion
        }
        else
        {
            background.color = index % 2 == 0 ? levelNotReachedBackgroundColor1 : levelNotReachedBackgroundColor2;

            #region level indicators colors
            levelLabel.color = levelNotReachedLabelsColor;
            pointsNeededLabel.color = levelNotReachedLabelsColor;
            trainingRewardRewardLabel.color = levelNotReachedLabelsColor;
            teamSlotRewardLabel.color = levelNotReachedLabelsColor;
            softCurrencyRewardLabel.color = levelNotReachedLabelsColor;
            hardCurrencyRewardLabel.color = levelNotReachedLabelsColor;
            #endregion
        }
    }
}
