/*
 * Shows or hides an object, and optionally enables a component and swaps its sprite and text
 * colour, depending on whether the current player belongs to any clan. On enable it waits for the
 * profile if needed, clears cached clan data when ClanSystem asks for a refresh, then applies the
 * result of GetCurrentPlayerClanID.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using TMPro;

namespace Selrolor.Social.Clans
{
	public class ConditionalOnPlayerInAClanActivation : MonoBehaviour
	{
		[SerializeField]
		private GameObject gameObjectToHandle;
		[SerializeField]
		private MonoBehaviour componentToActivate;
		[SerializeField]
		private bool activate;

		[SerializeField]
		private bool changeSprites;
		[SerializeField]
		private Image imageToChange;
		[SerializeField]
		private TextMeshProUGUI textToChange;
		[SerializeField]
		private Color deactiveColor;
		[SerializeField]
		private Color activeColor;
		[SerializeField]
		private Sprite activeSprite;
		[SerializeField]
		private Sprite deactiveSprite;

		[Inject]
		ICurrentPlayerInfoGetterAndSetter PlayerInfoGetter { get; set; }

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
			// This is a one-shot refresh: the first instance to see the flag clears the cached
			// data and resets the flag, so later instances use the cache.
			if (ClanSystem.refreshClanCachedData)
			{
				PlayerInfoGetter.ClearClanData();
				ClanSystem.refreshClanCachedData = false;
			}
			PlayerInfoGetter.GetCurrentPlayerClanID((string _clanID, bool _isSuccessful) =>
			{
				if (!_isSuccessful)
				{
					Debug.LogError("The ClanID couldn't be retrieved!!");
					return;
				}

				// An empty clan ID means the player is in no clan. For example, with activate
				// true, a member sees the object and a non-member does not.
				if (gameObjectToHandle != null) gameObjectToHandle.SetActive(_clanID != string.Empty ? activate : !activate);
				else Debug.LogWarning("The game object that should be activated/deactivated is null!!");

				if (componentToActivate != null)
				{
					componentToActivate.enabled = _clanID != string.Empty ? activate : !activate;

					// The sprite swap only happens when componentToActivate is set. Being in a
					// clan then forces the component on whatever activate says, and uses the
					// active sprite and colour; otherwise the inactive ones are used and the
					// enabled state from above is kept.
					if (changeSprites && imageToChange != null)
					{
						if (_clanID != string.Empty)
						{
							componentToActivate.enabled = true;
							imageToChange.sprite = activeSprite;
							textToChange.color = activeColor;
						}
						else
						{
							imageToChange.sprite = deactiveSprite;
							textToChange.color = deactiveColor;
						}
					}
				}
			});
		}
	}
}
