/*
 * Clan versus clan leaderboard screen. On enable, it starts the scroller with the leaderboard
 * service and requests the clan for ClanSystem.CurrentClanID. When that clan arrives, it writes
 * the clan's name, trophies and rank, and the remaining leaderboard time if a next chest exists.
 * It also makes the row open that clan's Detail view additively, then loads and sets the clan
 * logo. Disabling resets the scroller, and the next enable starts it again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Selrolor.UI;

namespace Selrolor.Social.Clans
{
	public class ClanVsClanLeaderboardController : MonoBehaviour
	{
		[Inject] private IClanInfoGetter ClanInfoProvider { get; set; }
		[Inject] private IClanVsClanLeaderboardService ClanVsClanLeaderboardProvider { get; set; }
		[SerializeField] private DynamicScrollerController ClanVsClanLeaderboardList;
		/// <summary>
		/// Field injection, while the other services here use injected properties.
		/// </summary>
		[Inject] private IClanLogoGetter logoGetter;
		[SerializeField] private Button ClanInfo;
		[SerializeField] private Image ClanLogoView;
		[SerializeField] private TextMeshProUGUI LeaderboardEndsIn;
		[SerializeField] private TextMeshProUGUI PlayerClanNameView;
		[SerializeField] private TextMeshProUGUI PlayerClanTrophyCountView;
		[SerializeField] private TextMeshProUGUI PlayerClanRankView;
		[Inject] private ILocalizationService LocalizationService { get; set; }
		private ClanInfo clanInfo;

		private void OnEnable()
		{
			ClanVsClanLeaderboardList.Init(ClanVsClanLeaderboardProvider, false);
			ClanInfoProvider.GetClanInfo(ClanSystem.CurrentClanID, OnClanInfoReceived);
		}

		private void OnClanListElementClick()
		{
			// Uses the id from the last received info, not ClanSystem.CurrentClanID.
			ClanSystem.LoadClanView(ClanView.Detail, true, clanInfo.ClanID);
		}

		private void OnClanInfoReceived(ClanInfo _clanInfo)
		{
			if (_clanInfo == null)
			{
				Debug.LogError("Clan info couldn't be retrieved!");
				return;
			}

			// When NextChestInfo is null, the end-time text keeps its previous value.
			if(_clanInfo.NextChestInfo != null)
			{
				// Localized prefix followed by the time remaining until TimeLimit, as formatted by
				// FormatUtils.
				LeaderboardEndsIn.text = string.Format("{0} {1}", LocalizationService.GetTranslationByKey(LocalizationKeys.CLAN_LEADERBOARD_END_KEY), FormatUtils.GetRemainingTime(_clanInfo.NextChestInfo.TimeLimit, LocalizationService)) ;
			}
			
			PlayerClanNameView.text = _clanInfo.Info.ClanName;
			PlayerClanTrophyCountView.text = _clanInfo.TrophyCount.ToString();
			PlayerClanRankView.text = _clanInfo.Rank.ToString();

			// Clearing first keeps a single listener across repeated enables.
			this.ClanInfo.onClick.RemoveAllListeners();
			this.ClanInfo.onClick.AddListener(this.OnClanListElementClick);

			// Stored before loading logos, because OnLogosReady reads LogoID from this field and
			// the click handler reads ClanID.
			clanInfo = _clanInfo;

			if (logoGetter.AreLogosReady())
			{
				OnLogosReady(true);
			}
			else
			{
				logoGetter.LoadLogos(OnLogosReady);
			}
		}

		private void OnLogosReady(bool _isSuccessful)
		{
			if (!_isSuccessful)
			{
				Debug.LogError("The logos couldn't be loaded from the server!!");
				return;
			}

			logoGetter.GetLogo(clanInfo.Info.LogoID, _logoSprite =>
			{
				if (_logoSprite == null)
				{
					Debug.LogError("The sprite logo couldn't be loaded!");
					return;
				}
                
                if(ClanLogoView != null)
                {
                    ClanLogoView.sprite = _logoSprite;
                }

			});
        }

		private void OnDisable()
		{
			// Clears the scroller on disable; OnEnable calls Init again.
			ClanVsClanLeaderboardList.Reset();
		}

	}

}
