/*
 * Scroll list row for one clan's score. Zenject injects the logo and clan info services through
 * Construct. SetData takes a ClanScoreListElementData, makes sure logos are loaded, writes the
 * texts and attaches the click handler. A click fetches that clan's info and, only if it arrives,
 * opens the Detail view additively for that clan id. The handler is detached while the request is
 * pending, so extra clicks start no further requests.
 */
using Selrolor.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Selrolor.Social.Clans
{
	public class ClanScoreListElementView : BScrollElementView
	{
		[SerializeField] private Button ClanInfo;
		[SerializeField] private Image ClanLogoView;
		[SerializeField] private TextMeshProUGUI ClanNameView;
		[SerializeField] private TextMeshProUGUI ClanTrophyCountView;
		[SerializeField] private TextMeshProUGUI ClanRankView;

		private IClanLogoGetter logoGetter;
		private IClanInfoGetter clanInfoProvider;
		private ClanScoreListElementData scoreData;

        [Inject]
		public void Construct(IClanLogoGetter _logoGetter, IClanInfoGetter _clanInfoProvider, ILocalizationService _localizationService)
		{
			logoGetter = _logoGetter;
			clanInfoProvider = _clanInfoProvider;
		}

		private void OnClanListElementClick()
		{
			if (scoreData == null || scoreData.ClanID == string.Empty)
			{
				Debug.LogError("No Clan ID is assigned to this score entry!!");
				return;
			}

			// Detached before the request, so clicks are ignored while it is pending. If the info
			// comes back null, the handler is not reattached until SetData runs again.
			this.ClanInfo.onClick.RemoveListener(this.OnClanListElementClick);

			clanInfoProvider.GetClanInfo(scoreData.ClanID, (ClanInfo _clanInfo) => 
			{
				if (_clanInfo == null)
				{
					Debug.LogError("Clan info couldn't be retrieved!");
					return;
				}

				ClanSystem.LoadClanView(ClanView.Detail, true, scoreData.ClanID);

				// Clearing before adding leaves exactly one listener.
				this.ClanInfo.onClick.RemoveAllListeners();
				this.ClanInfo.onClick.AddListener(this.OnClanListElementClick);
			});
		}

		private void OnDisable()
		{
			// SetData attaches the handler again, so a reused row works after being enabled again.
			this.ClanInfo.onClick.RemoveListener(this.OnClanListElementClick);
		}

		public override void SetData(IGetNumber _data)
		{
			if (logoGetter == null)
			{
				Debug.LogError("There is no data to write on the element of the scroll!... Did you defined ZENJECT precompilation define symbol in order to get the logoGetter injected?");
				return;
			}

			scoreData = _data as ClanScoreListElementData;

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

			// The sprite may arrive later; the texts below are written without waiting for it.
			logoGetter.GetLogo(scoreData.LogoID, _logoSprite =>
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
			ClanNameView.text = scoreData.ClanName;
            ClanTrophyCountView.text = scoreData.TrophyCount.ToString();
            ClanRankView.text = scoreData.Number.ToString();

			// Recycled rows receive SetData repeatedly; clearing first stops listeners from
			// stacking.
			this.ClanInfo.onClick.RemoveAllListeners();
			this.ClanInfo.onClick.AddListener(this.OnClanListElementClick);
		}

        /// <summary>
        /// Zenject factory type for this view; views created through it get Construct injected.
        /// </summary>
        public class Factory : Zenject.Factory<ClanScoreListElementView>
        {
        }
    }
}
