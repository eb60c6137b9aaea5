/*
 * Scene references for the clan progress screen: the trophy and personal goal bars with their
 * texts, the next chest deadline and total trophy texts, and a member list. It also holds goal
 * images and a pack image with gold, silver and bronze sprites and a claim button, plus injected
 * clan info and localization services.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Selrolor.Social.Clans
{
    public class ClanProgressController : MonoBehaviour
    {
        [SerializeField] private RectTransform TrophyCountBar;
        [SerializeField] private RectTransform personalGoalCountBar;
        [SerializeField] private TextMeshProUGUI NextChestEnds;
        [SerializeField] private TextMeshProUGUI TrophyCountBarText;
        [SerializeField] private TextMeshProUGUI PersonalBarText;
        [SerializeField] private TextMeshProUGUI TotalChestTrophyCountText;
        [SerializeField] private ClanMemberListController memberList;

        [SerializeField] private Image clanGoalImage;
        [SerializeField] private Image personalGoalImage;
        [SerializeField] private Image packImage;
        [SerializeField] private Button packClaimButton;
        [SerializeField] private Sprite goldPack;
        [SerializeField] private Sprite silverPack;
        [SerializeField] private Sprite bronzePack;

        private ClanInfo clanInfo;

        /// <summary>
        /// Inside this class, the name ClanInfo refers to this getter service, while the clanInfo
        /// field holds received clan data.
        /// </summary>
        [Inject] private IClanInfoGetter ClanInfo { get; set; }
        [Inject] private ILocalizationService LocalizationService { get; set; }

        private void OnClanInfoReceived(ClanInfo _clanInfo) { }

        private void ClaimReward() { }
    }
}
