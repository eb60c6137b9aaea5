/*
 * A test navigator that moves through ClanView values with previous and next buttons, loading each
 * view without additive mode. The first instance keeps its parent object across scene loads, and
 * any later duplicate's parent is destroyed at once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.Social.Clans.Mocks
{
	public class NavigationTesting : MonoBehaviour
	{
		[SerializeField]
		private Button prevButton;
		[SerializeField]
		private Button nextButton;

		private ClanView currentView = ClanView.List;
		/// <summary>
		/// Treats the enum's name count minus one as the value of the last view.
		/// </summary>
		private int		viewCount = System.Enum.GetNames(typeof(ClanView)).Length;

		private void Awake()
		{
			// The search also finds this object, so a count above one means another navigator
			// already exists.
			if (FindObjectsOfType<NavigationTesting>().Length > 1)
			{
				DestroyImmediate(transform.parent.gameObject);
			}
			else
			{
				DontDestroyOnLoad(transform.parent.gameObject);
			}
		}

		void OnEnable()
		{
			prevButton.onClick.RemoveAllListeners();
			prevButton.onClick.AddListener(OnPrevScene);

			nextButton.onClick.RemoveAllListeners();
			nextButton.onClick.AddListener(OnNextScene);
		}

		void OnDisable()
		{
			prevButton.onClick.RemoveListener(OnPrevScene);
			nextButton.onClick.RemoveListener(OnNextScene);
		}

		void OnNextScene()
        {
	        // Wraps from the last view back to List; every other view steps forward by one enum
	        // value.
	        if (currentView == (ClanView)(viewCount - 1))
	        {
		        currentView = ClanView.List;
	        }
	        else
	        {
		        currentView = currentView + 1;
	        }
            ClanSystem.LoadView(currentView, false);
        }

		void OnPrevScene()
		{
			currentView = currentView - 1;
			// For example, stepping back from value 1 reaches 0, which is replaced by the last
			// value, viewCount - 1.
			if (currentView == 0)
			{
				currentView = (ClanView)(viewCount - 1);
			}
			ClanSystem.LoadView(currentView, false);
		}
	}
}
