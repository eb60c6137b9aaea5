/*
 * Shows or hides an object depending on whether the clan on screen (ClanSystem.CurrentClanID) is
 * the player's own clan. On enable it makes sure the profile is loaded, fetches the shown clan's
 * info and then the player's clan ID, compares the two, and destroys its own GameObject once the
 * result is applied.
 */
using UnityEngine;
using Zenject;

namespace Selrolor.Social.Clans
{
	public class ConditionalOnPlayerClanBeingShownActivation : MonoBehaviour
	{
		[SerializeField]
		private GameObject gameObjectToHandle;
		[SerializeField]
		private bool activate;
		[SerializeField]
		private TabActivator tabActivator;

		[Inject]
		ICurrentPlayerInfoGetterAndSetter PlayerInfoGetter { get; set; }
		[Inject]
		IClanInfoGetter ClanInfoGetter { get; set; }

		private void OnEnable()
		{
			if (PlayerInfoGetter.IsPlayerProfileReady())
			{
				OnPlayerProfileLoaded();
			}
			else
			{
				PlayerInfoGetter.LoadPlayerProfile(OnPlayerProfileLoaded);
			}
		}

		void OnPlayerProfileLoaded()
		{
			ClanInfoGetter.GetClanInfo(ClanSystem.CurrentClanID, (ClanInfo _clanInfo) =>
			{
				if (_clanInfo == null)
				{
					Debug.LogError("Clan info couldn't be retrieved!");
					return;
				}
				PlayerInfoGetter.GetCurrentPlayerClanID((string _clanID, bool _isSuccessful) =>
				{
					if (!_isSuccessful)
					{
						Debug.LogError("The ClanID couldn't be retrieved!!");
						return;
					}

					// For example, with activate set to true, matching IDs turn the object on and
					// different IDs turn it off; with activate false the result is reversed.
					if (gameObjectToHandle != null) gameObjectToHandle.SetActive(_clanID == _clanInfo.ClanID ? activate : !activate);
					else Debug.LogWarning("The game object that should be activated/deactivated is null!!");

					if (tabActivator != null)
					{
						tabActivator.SetActivenes(_clanID == _clanInfo.ClanID);
					}

					// Destroying this holder makes the check run only once; disabling and enabling
					// it again does not repeat it.
					if (gameObject != null) Destroy(gameObject);

				});
			});
		}
	}
}
