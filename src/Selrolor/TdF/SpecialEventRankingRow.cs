/*
 * Fills one leaderboard row from a Score and its profile, and hides the whole row when the score,
 * the profile or its properties are missing. Rows alternate between two backgrounds by index
 * parity, and a third background marks the row whose profile ID matches the local player's.
 * Nationality and team name come from profile properties, and reward icons follow the flags and
 * amounts passed in. ClickedRewards reports the stored rank to the caller's callback.
 */
using System;
using Selrolor.Playlive.Entities;
using TdF.Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF
{
  public class SpecialEventRankingRow : MonoBehaviour
  {
    [SerializeField]
    GameObject container;
    [SerializeField]
    Image bg1;
    [SerializeField]
    Image bg2;
    [SerializeField]
    Image bgForPlayer;

    [SerializeField]
    TextMeshProUGUI rank;
    [SerializeField]
    Image flag;
    [SerializeField]
    TextMeshProUGUI name;
    [SerializeField]
    TextMeshProUGUI points;

    [SerializeField]
    GameObject masterCyclistRewardParent;

    [SerializeField]
    GameObject diamondCyclistRewardParent;

    [SerializeField]
    GameObject platinumCyclistRewardParent;

    [SerializeField]
    GameObject goldCyclistRewardParent;

    [SerializeField]
    GameObject silverCyclistRewardParent;

    [SerializeField]
    GameObject bronzeCyclistRewardParent;

    [SerializeField]
    GameObject hardCurrencyRewardParent;
    [SerializeField]
    TextMeshProUGUI hardCurrencyRewardValue;

    [SerializeField]
    GameObject softCurrencyRewardParent;
    [SerializeField]
    TextMeshProUGUI softCurrencyRewardValue;

    [SerializeField]
    GameObject bikePartsRewardParent;
    [SerializeField]
    TextMeshProUGUI bikePartsRewardValue;

    /// <summary>
    /// Stored by Setup for ClickedRewards. When the caller gives no rank, it is -1.
    /// </summary>
    Action<int> rewardsClickCallback;
    int rewardForRank;

    public void Setup(int index, Score score, Action<int> _rewardsClickCallback, int _rewardForRank = -1, bool masterRiderAsReward = false, bool diamondRiderAsReward = false, bool platinumRiderAsReward = false, bool goldRiderAsReward = false, bool silverRiderAsReward = false, bool bronzeRiderAsReward = false, int hardCurrencyToGive = 0, int softCurrencyToGive = 0, int bikePartsToGive = 0)
    {
      rewardsClickCallback = _rewardsClickCallback;
      rewardForRank = _rewardForRank;
      // The callback and rank are stored even when the row ends up hidden.
      if (score != null && score.Profile != null && score.Profile.Properties != null)
      {
        container.SetActive(true);

        Profile profile = score.Profile;
        bg1.gameObject.SetActive(index % 2 == 0);
        bg2.gameObject.SetActive(!(index % 2 == 0));
        // The highlight needs a non-null profile ID equal to the local player's profile Id.
        bgForPlayer.gameObject.SetActive(score.ProfileId != null && score.ProfileId.Equals(Singleton<PlayerProfile>.Instance.GetProfile().Id));
        rank.text = score.Rank.Value.ToString();

        if(flag != null)
        {
          // A missing Nationality property gives null, which hides the flag.
          string nationality = profile.Properties.ContainsKey("Nationality") ? profile.Properties["Nationality"].ToString() : null;
          flag.gameObject.SetActive(!string.IsNullOrEmpty(nationality));
          if(!string.IsNullOrEmpty(nationality))
          {
            global::TdF.ResourcesManagement.Loading.SpriteLoader.LoadSprite(flag, "flagssmall-gfx", nationality);
          }
        }

        // A missing team name shows an empty string.
        name.text = profile.Properties.ContainsKey("UniqueTeamName") ? profile.Properties["UniqueTeamName"].ToString() : string.Empty;
        points.text = score.Value.Value.ToString();

        // Each rider tier icon follows its own flag, so several can show at once.
        masterCyclistRewardParent.SetActive(masterRiderAsReward);
        diamondCyclistRewardParent.SetActive(diamondRiderAsReward);
        platinumCyclistRewardParent.SetActive(platinumRiderAsReward);
        goldCyclistRewardParent.SetActive(goldRiderAsReward);
        silverCyclistRewardParent.SetActive(silverRiderAsReward);
        bronzeCyclistRewardParent.SetActive(bronzeRiderAsReward);

        //hard currency
        hardCurrencyRewardParent.SetActive(hardCurrencyToGive > 0);
        // The amount text is written even when its parent is hidden for zero or negative amounts.
        // The soft currency and bike part rows below follow the same rule.
        hardCurrencyRewardValue.text = hardCurrencyToGive.ToString();

        //soft currency
        softCurrencyRewardParent.SetActive(softCurrencyToGive > 0);
        softCurrencyRewardValue.text = softCurrencyToGive.ToString();

        //bike parts
        bikePartsRewardParent.SetActive(bikePartsToGive > 0);
        bikePartsRewardValue.text = bikePartsToGive.ToString();
      }
      else
      {
        container.SetActive(false);
      }
    }

    public void ClickedRewards()
    {
      // Without a callback, a click does nothing; otherwise it passes the rank given at Setup.
      if (rewardsClickCallback != null)
      {
        rewardsClickCallback(rewardForRank);
      }
    }
  }
}
