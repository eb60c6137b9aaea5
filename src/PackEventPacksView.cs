/*
 * Fills the pack views of a pack event from its static data and the player's score. Each view gets
 * its reward pack's id and image, the points that pack needs, the fill of its progress bar and
 * whether it is the highlighted pack. A view whose reward is missing is hidden.
 */
using System.Collections.Generic;
using Selrolor.FenvaLin;
using Selrolor.TdF;
using TMPro;
using UnityEngine;
using TdF.ResourcesManagement;

/// <summary>
/// The four reward packs of a pack event, the highest pack the score reaches highlighted.
/// </summary>
public class PackEventPacksView : MonoBehaviour
{
    [SerializeField] private List<PackEventPackView> packViews = new List<PackEventPackView>();
    [SerializeField] private TextMeshProUGUI pointsLabel;

    /// <summary>
    /// Kept from the last Setup; a null one returns at once and leaves every view as it was.
    /// </summary>
    private PackEventStaticData staticData;

    public void Setup(PackEventStaticData _staticData, int currentScore)
    {
        staticData = _staticData;
        if (staticData == null)
        {
            return;
        }
        if (pointsLabel != null)
        {
            pointsLabel.text = currentScore.ToString();
        }

        // From the highest pack down, so only the highest pack reached is highlighted.
        bool highlightedPackFoundAlready = false;
        // View i shows reward i. With needs of 100, 300, 600 and 1000 and a score of 350, views 3
        // and 2 are not reached and view 1 is highlighted; the flag then keeps view 0 from
        // lighting up as well.
        for (int i = packViews.Count - 1; i >= 0; i--)
        {
            PackRewardStaticData reward = staticData.GetPackReward(i);
            if (reward == null)
            {
                packViews[i].gameObject.SetActive(false);
                continue;
            }
            // Matched on the pack's name loc id; with no match the view gets a null id and image
            // but still shows its points.
            ShopPackItem pack = ItemDatabase.Instance.GetShopPacksList().Find(p => p.NameLocId.Equals(reward.RewardPackName));
            bool highlighted = !highlightedPackFoundAlready && currentScore >= reward.PointsNeededToGetReward;
            // Score over the needed points, capped at 1: 150 of 300 gives 0.5. A need of 0 is read
            // as 1, so the division never goes by zero.
            float progress = Mathf.Clamp01(currentScore / (float)Mathf.Max(1, reward.PointsNeededToGetReward));
            packViews[i].gameObject.SetActive(true);
            packViews[i].Setup(pack != null ? pack.playliveItem.Id : null, pack != null ? pack.PackImageName : null, "iap-packs-gfx",
                reward.PointsNeededToGetReward, highlighted, highlightedPackFoundAlready, progress, progress);
            highlightedPackFoundAlready = highlightedPackFoundAlready || highlighted;
        }
    }
}
