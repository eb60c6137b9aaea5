/*
 * Switches a tab view between content pages, keeping exactly one page marked as current. Awake
 * hides every page, shows the start page and connects each page's tab button to Change. Change
 * hides the old page, shows the new one and then invokes PageChangedCallback.
 */
using System;
using System.Collections.Generic;
#pragma warning disable 0618

using DG.Tweening;
using TdF.Player;
using UnityEngine;
using UnityEngine.UI;

public class PageView : MonoBehaviour
{
    [Serializable]
    public class Content
    {
        public CanvasGroup canvasGroup;
        public RectTransform container;
        public TwoStatesButton twoStatesButton;

        /// <summary>
        /// Set by Build, and used by onClick to ask the owning view to switch to this page.
        /// </summary>
        private PageView pageView;

        public bool isActive;
        public string label;

        public void Build(PageView _pageView)
        {
            pageView = _pageView;

            if( twoStatesButton != null )
            {
                // Old listeners are removed first, so building again does not add the click
                // handler twice.
                twoStatesButton.button.onClick.RemoveAllListeners();
                twoStatesButton.button.onClick.AddListener( onClick );
            }
        }

        private void onClick()
        {
            Singleton<SoundManager>.Instance.PlaySound( "MENU_SELECT" );
            pageView.Change( this );
        }

        public void Show(bool force = false)
        {
            isActive = true;
            if( canvasGroup != null )
            {
                canvasGroup.DOKill();
                canvasGroup.alpha = 0.1f;
                // The fade starts at 0.1 alpha and, after a 0.1 second delay, rises to full over
                // 0.8 seconds, or instantly when forced.
                canvasGroup.DOFade( 1, force ? 0 : 0.8f ).SetDelay( 0.1f );
            }

            container.gameObject.SetActive(true);
            if( twoStatesButton != null ) twoStatesButton.Enable();
        }

        public void Hide(bool force = false)
        {
            isActive = false;
            disable();
            if( twoStatesButton != null ) twoStatesButton.Disable();
        }

        private void disable()
        {
            container.gameObject.SetActive( isActive );
        }
    }

    public List<Content> contentList;

    public Content currentContent;

    public int startedContentID = 0;

    public Action PageChangedCallback;

    private void Awake()
    {
        Reset();
        for (int i = 0; i < contentList.Count; i++) contentList[i].Build(this);
    }

    public void Change(Content targetContent)
    {
        // Picking the page that is already current does nothing, and no callback is sent.
        if( currentContent != targetContent )
        {
            currentContent.Hide();
            currentContent = targetContent;
            currentContent.Show();
            if( PageChangedCallback != null ) PageChangedCallback();
        }
    }

    public void GoTo(int id)
    {
        Change(contentList[id]);
    }

    public int GetCurrentContentId()
    {
        if (currentContent != null && contentList != null)
            return contentList.IndexOf(currentContent);
        else
            return -1;
    }

    public void Reset(bool toCurrentContent = false)
    {
        for(int i = 0; i < contentList.Count; i++)
            contentList[i].Hide(true);

        // By default the view returns to startedContentID; passing true keeps the current page and
        // shows it again.
        if(!toCurrentContent)
            currentContent = contentList[startedContentID];

        currentContent.Show();

        // startedContentID is used only on the first reset, and later resets go back to page 0.
        startedContentID = 0;
    }
}
