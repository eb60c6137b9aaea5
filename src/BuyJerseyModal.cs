/*
 * Shows a confirmation modal for buying a jersey. Awake places one instance of the card prefab in
 * the container and keeps its JerseyCardView, which setData fills along with the cost label.
 * onConfirm hides both buttons and shows the loader before calling confirmCallback. Start, Open
 * and Close restore the buttons and hide the loader, so the modal is idle each time it is shown or
 * dismissed.
 */
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class BuyJerseyModal : AbstractModalController
{
    public JerseyCardView toBuy;
    bool thinking = false;
    public GameObject loader;
    public Action closeCallback;
    public TextMeshProUGUI costLabel;

    public GameObject PrefabCard;
    public RectTransform RectCardContainer;

    private void Awake()
    {
        // The card is built in Awake so that toBuy exists before setData uses it.
        GameObject go = Instantiate(PrefabCard, new Vector3(), Quaternion.identity);
        toBuy = go.GetComponent<JerseyCardView>();

        go.transform.SetParent(RectCardContainer.transform, false);
        // This resets the instantiated card's RectTransform to fit the container.
        go.GetComponent<RectTransform>().ResetAnchorsPositionAndSize();
    }

    public override void Start()
    {
        base.Start();
        buttonClose.gameObject.SetActive(true);
        confirmButton.gameObject.SetActive(true);
        loader.SetActive(false);
    }



    internal void setData(JerseyStaticData jerseyData)
    {
        costLabel.text = jerseyData.Cost.ToString();
        // The card is drawn against the player's own team jersey from the game state.
        toBuy.BuildCard(jerseyData, GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamJersey, null, false, true);
    }
    public override void Open(UnityEngine.Object param = null)
    {
        base.Open(param);
        buttonClose.gameObject.SetActive(true);
        confirmButton.gameObject.SetActive(true);
        loader.SetActive(false);
    }

    

    public override void onConfirm()
    {
        SoundManager.Instance.PlaySound("MENU_SELECT", false);
        thinking = true;
        buttonClose.gameObject.SetActive(false);
        confirmButton.gameObject.SetActive(false);
        loader.SetActive(true);
        confirmCallback();
    }

    public override void Close(UnityEngine.Object param = null)
    {
        // Closing a modal that is not open changes no controls and skips closeCallback.
        if (!opened)
        {
            return;
        }
        base.Close(param);
        buttonClose.gameObject.SetActive(true);
        confirmButton.gameObject.SetActive(true);
        loader.SetActive(false);
        if (closeCallback != null)
        {
            closeCallback();
        }
    }






}
