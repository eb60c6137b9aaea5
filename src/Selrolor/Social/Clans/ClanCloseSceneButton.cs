/*
 * Closes the configured clan view through ClanSystem when the Button on this GameObject is
 * clicked. The click listener is attached in OnEnable and detached in OnDisable.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.Social.Clans
{
	[RequireComponent(typeof(Button))]
	public class ClanCloseSceneButton : MonoBehaviour
	{
		[SerializeField]
		private ClanView view;
		private Button button;

		private void Awake()
		{
			button = GetComponent<Button>();
		}

		protected void OnEnable()
		{
			// Clears every listener on the button, including any set in the Inspector, so
			// CloseView ends up as the only handler.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(CloseView);
		}

		protected void OnDisable()
		{
			button.onClick.RemoveListener(CloseView);
		}

        private void CloseView()
		{
            ClanSystem.CloseView(view);
		}
	}
}
