/*
 * Shows one selectable nationality card. BuildCard stores the nationality and the tap callback,
 * loads the flag sprite and the localized name, rebinds the button, and then applies the selected
 * state. UpdateState, which Refresh also calls, compares the card with the player's current
 * nationality and locks the card when they match. The Shown flag is a separate piece of state:
 * hide and show change only the flag, while forceHide and forceShow also switch the GameObject and
 * its alpha. AnimateChange plays a slide-and-fade entrance.
 */
using DG.Tweening;
using TdF.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FlagCardView : MonoBehaviour
{
    [SerializeField] private RectTransform cardRect;
    [SerializeField] private RectTransform innerPanelRect;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private Button actionButton;
    [SerializeField] private GameObject alreadySelectedParent;
    [SerializeField] private TextMeshProUGUI labelName;
    [SerializeField] private Image flagImage;

    private string nationality;
    private Vector2 initInerPosition;

    private System.Action<string> clickDelegate;
    private bool isSelected;
    private bool shown;

    public RectTransform CardRect
    {
        get { return cardRect; }
    }

    public string Nationality
    {
        get { return nationality; }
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

    public void Refresh(string playerSelectedNationality)
    {
        UpdateState(playerSelectedNationality);
    }
    
    public void UpdateState(string playerSelectedNationality)
    {
        // BuildCard must run first, because calling Equals on a null nationality throws. The
        // comparison is an exact, case-sensitive match.
        isSelected = nationality.Equals(playerSelectedNationality);
        actionButton.enabled = !isSelected;
        alreadySelectedParent.SetActive(isSelected);
    }

    public void BuildCard(string _nationality, string playerSelectedNationality, System.Action<string> _clickDelegate)
    {
        nationality = _nationality;
        clickDelegate = _clickDelegate;
        SpriteLoader.LoadSprite(flagImage, "flagssmall-gfx", nationality);
        labelName.text = Helpers.GetLocalizedNationality(nationality);
        // Clearing the listeners added from code keeps a rebuilt card at one tap handler, so one
        // tap never fires the callback twice.
        actionButton.onClick.RemoveAllListeners();
        actionButton.onClick.AddListener(() => { Clicked(); });
        UpdateState(playerSelectedNationality);
    }

    private void Clicked()
    {
        // No null check is made here, so BuildCard must be given a non-null callback.
        clickDelegate(nationality);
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
        // The alpha is set while the object is hidden. forceShow restores it to 1.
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
        // Completing any running tweens first puts the card at its resting position, so the x read
        // on the next line is the final x and not a point partway through a slide.
        cardRect.DOKill(true);

        canvasGroup.DOFade(0f, 0.3f).From();
        // From() starts the tween at the given value and moves it to the current one. For example,
        // with side 1 and x 0 the card slides from -100 to 0 over 0.7 s, and side -1 starts it at
        // +100. The fade above likewise runs from alpha 0 up to the current alpha over 0.3 s.
        cardRect.DOLocalMoveX(cardRect.localPosition.x - side * 100, 0.7f).From();
    }
}
