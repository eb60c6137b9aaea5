/*
 * Shows two cyclist cards for confirming a change in the selection. Awake instantiates the card
 * prefab twice: the view held as current goes into RectCardContainer and the one held as toChange
 * goes into RectCurrentCardContainer. setData builds both cards from the given cyclists, marks
 * them as in change and hides their states. Start routes the confirm button to onConfirm, which
 * closes the modal and then calls confirmCallback.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChangeCardsModalController : AbstractModalController
{
    public CyclistCardView toChange;
    public CyclistCardView current;
    public bool Swap;

    public GameObject PrefabCard;
    public RectTransform RectCardContainer;
    public RectTransform RectCurrentCardContainer;



    public TextMeshProUGUI averageLabel;    
    public TextMeshProUGUI averageLabelDiff;

    public RectTransform averageFill;
    public RectTransform averageBackground;

    [SerializeField]
    private GameObject tutorialGlow;

    private void Awake()
    {
        GameObject go = Instantiate(PrefabCard, new Vector3(), Quaternion.identity);
        current = go.GetComponent<CyclistCardView>();

        go.transform.SetParent(RectCardContainer.transform, false);
        go.GetComponent<RectTransform>().ResetAnchorsPositionAndSize();


        go = Instantiate(PrefabCard, new Vector3(), Quaternion.identity);
        toChange = go.GetComponent<CyclistCardView>();
        go.transform.SetParent(RectCurrentCardContainer.transform, false);
        go.GetComponent<RectTransform>().ResetAnchorsPositionAndSize();


    }

    public override void Start()
    {
        base.Start();
        this.confirmButton.onClick.AddListener(onConfirm);

        if (this.buttonClose != null)
        {
            // While the mandatory tutorial runs, the close button is hidden and confirm is left as
            // the way out of this modal.
            this.buttonClose.gameObject.SetActive(!TutorialController.IsMandatoryTutorialInProgress());
        }
    }

    public override void onConfirm()
    {
        Close();
        confirmCallback();
    }

    internal void setData(CyclistData cyclistToChange, CyclistData currenteSelectedCyclist, bool swap = false, int team = 0)
    {
        this.Swap = swap;
        toChange.inChange = true;
        current.inChange = true;
        toChange.buildCard(cyclistToChange, true);
        toChange.HideAllStates();
        current.buildCard(currenteSelectedCyclist, true);
        current.HideAllStates();

        // The glow is shown only during the mandatory tutorial and is re-evaluated on each setData
        // call.
        if (this.tutorialGlow != null)
        {
            this.tutorialGlow.SetActive(TutorialController.IsMandatoryTutorialInProgress());
        }
    }
}
