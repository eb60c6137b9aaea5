/*
 * Loads a clan view through ClanSystem when the Button on this GameObject is clicked, either
 * additively or not. It first hides an optional canvas object. The listener is wired in OnEnable
 * and removed in OnDisable.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.Social.Clans
{
	[RequireComponent(typeof(Button))]
	public class ClanLoadSceneButton : MonoBehaviour
	{
		[SerializeField]
		private ClanView view;
		[SerializeField]
		private bool additive;
		private Button button;
		[SerializeField]
		private GameObject objectWithCanvas;

		private void Awake()
		{
			button = GetComponent<Button>();
		}

		protected void OnEnable()
		{
			// Removing every listener first keeps re-enabling from stacking duplicate LoadView
			// handlers.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(LoadView);
		}

		protected void OnDisable()
		{
			button.onClick.RemoveListener(LoadView);
		}

        private void LoadView()
		{
			// The canvas is hidden before the load starts, so it stays hidden even if the new view
			// opens additively.
			DisableMyCanvas();
            ClanSystem.LoadView(view, additive);
        }

		/// <summary>
		/// For transition
		/// </summary>
		private void DisableMyCanvas()
		{
			if (objectWithCanvas != null)
			{
				objectWithCanvas.SetActive(false);
			}
		}
	}
}
