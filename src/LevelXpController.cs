/*
 * Displays the player's level, the XP gained within the current level as "gained/needed", and a
 * progress bar filled to the profile's LevelProgress.
 */
using UnityEngine;
using UnityEngine.UI;


using TMPro;

public class LevelXpController : MonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI levelLabel = null;
    [SerializeField]
    TextMeshProUGUI levelProgressNumbersLabel = null;
    [SerializeField]
    Image levelProgressBar = null;

    public void Refresh()
    {
        int level = Singleton<GameDataManager>.Instance.PlayerStateData.Level;
        int value = Singleton<GameDataManager>.Instance.PlayerStateData.XP;
        // At level 1 or below the level's range starts from zero XP.
        int start = (level <= 1) ? 0 : Singleton<GameDataManager>.Instance.PlayerStateData.XPNeededForPreviousLevel;
        int end = Singleton<GameDataManager>.Instance.PlayerStateData.XPNeededForNextLevel;
        // Example: previous threshold 100, next 250 and XP 180 display "80/150". If end is not
        // above start, the full end value is shown as the total.
        int total = (end > start) ? end - start : end;

        levelLabel.text = level.ToString();
        levelProgressNumbersLabel.text = (value - start).ToString() + "/" + total;
        // The bar width comes from PlayerProfile's LevelProgress, not from the numbers above, and
        // sets the right anchor as a fraction of the parent.
        levelProgressBar.rectTransform.anchorMax = new Vector2(Singleton<TdF.Player.PlayerProfile>.Instance.PlayerStateData.LevelProgress, 1f);
        levelProgressBar.rectTransform.anchoredPosition = new Vector2(0f, 0f);
    }
}
