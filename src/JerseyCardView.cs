/*
 * Shows one jersey card in a shop list. BuildCard stores the jersey data and the tap callback,
 * fills in the sprite, name and cost, rebinds the button, and then works out which markers to
 * show. UpdateState decides between the selected marker, the owned marker and the buy marker,
 * based on the player's current jersey and ownership. A confirm-popup mode keeps the ownership
 * markers out of view. Refresh reapplies that state only on a card that has been built. hide and
 * show change only the Shown flag, while forceHide and forceShow also switch the GameObject and
 * its alpha. AnimateChange replays the entrance tween.
 */
using System;
using DG.Tweening;
using TdF.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class JerseyCardView : MonoBehaviour
{
    [SerializeField] private RectTransform cardRect;
    [SerializeField] private RectTransform innerPanelRect;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private Button actionButton;
    [SerializeField] private GameObject alreadyBoughtParent;
    [SerializeField] private GameObject toBuyParent;
    [SerializeField] private GameObject alreadySelectedParent;
    [SerializeField] private TextMeshProUGUI labelName;
    [SerializeField] private Image jerseyImage;
    [SerializeField] private TextMeshProUGUI costLabel;
    
    [SerializeField] private Image leftBackground;
    [SerializeField] private Image rightBackground;
    
    [SerializeField] private Image leftFadeBackground;
    [SerializeField] private Image rightFadeBackground;



    private JerseyStaticData jerseyData;
    private Vector2 initInerPosition;

    private Action<JerseyStaticData> clickDelegate;
    private bool isSelected;
    private bool shown;

    public RectTransform CardRect
    {
        get { return cardRect; }
    }

    public JerseyStaticData JerseyData
    {
        get { return jerseyData; }
    }

    public bool Shown
    {
        get { return shown; }
    }

    public Button ActionButton
    {
        get { return actionButton; }
    }

    private void Start()
    {
        initInerPosition = innerPanelRect.position;
    }

    public void Refresh(JerseyStaticData playerSelectedJersey, bool isBought)
    {
        // UpdateState reads jerseyData, so a card that has not been built yet is skipped instead
        // of throwing.
        if (jerseyData == null)
            return;
        UpdateState(playerSelectedJersey, isBought);
    }
    
    public void UpdateState( JerseyStaticData playerSelectedJersey, bool isBought, bool forConfirmPopup = false )
    {
        // Jerseys are matched by id, and playerSelectedJersey must be non-null.
        isSelected = jerseyData.JerseyDataId == playerSelectedJersey.JerseyDataId;
        actionButton.enabled = !isSelected;
        alreadySelectedParent.SetActive(isSelected);
        // The owned marker appears only when the jersey is bought, the card is not in a popup, and
        // the jersey is not the current one. For example, a jersey that is bought and selected
        // shows only the selected marker.
        alreadyBoughtParent.SetActive(isBought && !forConfirmPopup && !isSelected);
        // The buy marker ignores isSelected. So a jersey that is not bought but is selected shows
        // both the selected marker and the buy marker, unless the card is in the popup.
        toBuyParent.SetActive(!isBought && !forConfirmPopup);
    }

    public void BuildCard(JerseyStaticData _jerseyData, JerseyStaticData playerSelectedJersey, Action<JerseyStaticData> _clickDelegate, bool isBought, bool forConfirmPopup = false)
    {
        jerseyData = _jerseyData;
        clickDelegate = _clickDelegate;
        // The sprite is looked up in the jersey atlas by its numeric id as text.
        SpriteLoader.LoadSprite(jerseyImage, "teamjerseys-gfx", jerseyData.JerseyDataId.ToString());
        labelName.text = jerseyData.Name;
        costLabel.text = jerseyData.Cost.ToString();
        actionButton.onClick.RemoveAllListeners();
        actionButton.onClick.AddListener(() => { Clicked(); });
        UpdateState(playerSelectedJersey, isBought, forConfirmPopup);
    }

    private void Clicked()
    {
        // With a null callback, a tap does nothing.
        if (clickDelegate != null)
            clickDelegate.Invoke(jerseyData);
    }

    internal void hide()
    {
        shown = false;
    }

    internal void show()
    {
        shown = true;
    }

    internal void forceHide()
    {
        gameObject.SetActive(false);
        shown = false;
        canvasGroup.alpha = 0.3f;
    }

    internal void forceShow()
    {
        gameObject.SetActive(true);
        shown = true;
        canvasGroup.alpha = 1;
    }

    internal void setSelectedState()
    {
        actionButton.enabled = false;
    }

    internal void removeSelectedState()
    {
        actionButton.enabled = true;
    }

    public void AnimateChange( int side )
    {
        // Both targets are completed before restarting. This keeps the x read below at its resting
        // value and stops fades from stacking when the method is called repeatedly.
        cardRect.DOKill(true);
        canvasGroup.DOKill(true);

        canvasGroup.DOFade(0f, 0.3f).From();
        cardRect.DOLocalMoveX(cardRect.localPosition.x - side * 100, 0.7f).From();
    }
}
