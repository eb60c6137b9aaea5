using UnityEngine;

namespace Selrolor.TdF
{
	/// <summary>
	/// A one-time note pointing at the special events button: shown the first time the button
	/// appears on this device, until the player closes it.
	/// </summary>
	public class MainHubSpecialEventsInfo : MonoBehaviour
	{
		private const string SHOWN_KEY = "MainHubSpecialEventsInfoShown";

		public void ShowIfNeeded()
		{
			bool needed = PlayerPrefs.GetInt(SHOWN_KEY, 0) == 0;
			gameObject.SetActive(needed);
			if (needed)
			{
				PlayerPrefs.SetInt(SHOWN_KEY, 1);
				PlayerPrefs.Save();
			}
		}

		public void CloseTapped()
		{
			gameObject.SetActive(false);
		}
	}
}
