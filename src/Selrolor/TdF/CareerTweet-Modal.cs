/*
 * Shows up to two career tweets that slide in from the right, stay for visibilityTime seconds and
 * slide back out, after which the modal disables itself. Setup opens the modal and fills each
 * TweetPanel; a panel given no data is hidden at once and marked as closing. Each frame, every
 * panel's timer decides when to hide it, and once both panels' containers are inactive the modal
 * is disabled. CareerTweetMessageObject sits on a tweet and hides its panel on any pointer or drag
 * event.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Selrolor.TdF;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class CareerTweetModal : AbstractModalController
{
	[Serializable]
	public class TweetPanel
	{
		[SerializeField] private TextMeshProUGUI tweetMessage = null;
		[SerializeField] private TextMeshProUGUI tweetAuthor = null;
		[SerializeField] private TextMeshProUGUI tweetAuthorLink = null;

		public RectTransform mainContainer = null;

		private float timer = 0.0f;

		/// <summary>
		/// isClosing stops the timer from triggering a hide, and makes HideFirstPanel and
		/// HideSecondPanel run their slide-out only once per shown tweet.
		/// </summary>
		[HideInInspector] public bool isClosing = false;

		public void AsignData(CareerTweetData tweetData, string closestEnemyTeam, string playerTeamName, string competitionName)
		{
			if (tweetData != null)
			{
				mainContainer.gameObject.SetActive(true);

				string author = tweetData.GetTweetAuthor(closestEnemyTeam);

				tweetAuthor.text = author;
				tweetAuthorLink.text = "@" + author;
				tweetMessage.text = tweetData.GetTweetMessage(playerTeamName, closestEnemyTeam) + "\n" + tweetData.GetFormatedHashtags(author, competitionName);

				// Timer and closing flag are reset so a reused panel starts a fresh visibility
				// period.
				timer = 0.0f;
				isClosing = false;
			}
			else
			{
				mainContainer.gameObject.SetActive(false);
				isClosing = true;
			}
		}

		public bool Update(float deltaTime, float visibilityTime)
		{
			timer += Time.deltaTime;
			// True only while the panel is still shown and has outlived visibilityTime, e.g. after
			// more than 5 seconds with the default.
			return !isClosing && timer > visibilityTime;
		}
	}

	[SerializeField] private TweetPanel firstTweetPanel = null;
	[SerializeField] private TweetPanel secondTweetPanel = null;
	[SerializeField] private float transitionTime = 0.5f;
	[SerializeField] private float visibilityTime = 5.0f;

	protected override void Update()
	{
		base.Update();

		if (firstTweetPanel.Update(Time.deltaTime, visibilityTime))
		{
			HideFirstPanel();
		}

		if (secondTweetPanel.Update(Time.deltaTime, visibilityTime))
		{
			HideSecondPanel();
		}

		// Once both containers are inactive, whether from null data or a finished slide-out, the
		// modal disables itself.
		if (!firstTweetPanel.mainContainer.gameObject.activeInHierarchy && !secondTweetPanel.mainContainer.gameObject.activeInHierarchy)
		{
			Disable();
		}
	}

	public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, List<Action> callbacks = null)
	{
		// Does not call the base transition; each panel slides out and deactivates, and Update
		// then disables the modal.
		HideFirstPanel();
		HideSecondPanel();
	}

	public void Setup(string closestEnemyTeam, string playerTeamName, string competitionName, CareerTweetData firstTweetData, CareerTweetData secondTweetData = null)
	{
		Open(null);

		firstTweetPanel.AsignData(firstTweetData, closestEnemyTeam, playerTeamName, competitionName);
		secondTweetPanel.AsignData(secondTweetData, closestEnemyTeam, playerTeamName, competitionName);

		// Panels start at x 500 and tween to x -500, both at y -150.
		firstTweetPanel.mainContainer.anchoredPosition3D = new Vector2(500.0f, -150.0f);
		Vector3 target = new Vector3(-500.0f, -150.0f, 0.0f);

		Tweener tweener = firstTweetPanel.mainContainer.DOAnchorPos(target, transitionTime);
		if (secondTweetData != null)
		{
			secondTweetPanel.mainContainer.anchoredPosition3D = new Vector3(500.0f, -150.0f);
			// With a second tweet, once the first arrives the second takes its place at y -150 and
			// the first moves down to y -430, so the newest tweet sits on top.
			tweener.OnComplete(() =>
			{
				secondTweetPanel.mainContainer.DOAnchorPos(new Vector3(-500.0f, -150.0f), transitionTime);
				firstTweetPanel.mainContainer.DOAnchorPos(new Vector3(-500.0f, -430.0f), transitionTime);
			});
		}
	}

	public void HideFirstPanel()
	{
		if (!firstTweetPanel.isClosing)
		{
			firstTweetPanel.isClosing = true;
			// Slides out to x 500 at the panel's current y, so a tweet that was moved down leaves
			// from the lower row; the panel is deactivated when the tween ends.
			Vector3 offScreen = new Vector3(500.0f, firstTweetPanel.mainContainer.anchoredPosition.y, 0.0f);
			Tweener tweener = firstTweetPanel.mainContainer.DOAnchorPos(offScreen, transitionTime);
			tweener.OnComplete(() => firstTweetPanel.mainContainer.gameObject.SetActive(false));
		}
	}

	public void HideSecondPanel()
	{
		if (!secondTweetPanel.isClosing)
		{
			secondTweetPanel.isClosing = true;
			Vector3 offScreen = new Vector3(500.0f, secondTweetPanel.mainContainer.anchoredPosition.y, 0.0f);
			Tweener tweener = secondTweetPanel.mainContainer.DOAnchorPos(offScreen, transitionTime);
			tweener.OnComplete(() => secondTweetPanel.mainContainer.gameObject.SetActive(false));
		}
	}

}

namespace Selrolor.TdF
{
	/// <summary>
	/// Any press, release or drag on the tweet hides its panel; tweetId 0 maps to the first panel
	/// and every other value to the second. Repeated events start no new slide because the hide
	/// methods check isClosing.
	/// </summary>
	public class CareerTweetMessageObject : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
	{
        [SerializeField] CareerTweetModal parent = null;
		[SerializeField] int tweetId = 0;

		public void OnPointerDown(PointerEventData eventData)
		{
			Close();
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			Close();
		}

		public void OnDrag(PointerEventData eventData)
		{
			Close();
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			Close();
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			Close();
		}

		private void Close()
		{
			if (tweetId == 0)
			{
				parent.HideFirstPanel();
			}
			else
			{
				parent.HideSecondPanel();
			}
		}
	}
}
