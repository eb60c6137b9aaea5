using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.Social.Clans
{
	/// <summary>
	/// Makes a tab available or not: its object shows and its button takes taps only when active.
	/// </summary>
	public class TabActivator : MonoBehaviour
	{
		[SerializeField]
		private GameObject tab;
		[SerializeField]
		private Button tabButton;

		public bool IsActive { get; private set; }

		public void SetActivenes(bool active)
		{
			IsActive = active;
			if (tab != null)
			{
				tab.SetActive(active);
			}
			if (tabButton != null)
			{
				tabButton.interactable = active;
			}
		}
	}
}
