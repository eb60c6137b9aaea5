/*
 * Drives one stage button in a stage list: a background state, a stage-type icon or a "standard"
 * marker, an optional stage-number label, and a highlight image that fades in or out. Build resets
 * every visual and shows the icon for a stage subtype. SetStandard swaps icons for a standard
 * marker, and SetBackType picks the background and recolours the label and icons to match. The
 * label stays hidden from Awake until SetStageNumber fills it.
 */
using TdF.Localization;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using TMPro;
using Selrolor.CrossPromo.CrossPromoInternal;

public class StageButtonController : MonoBehaviour {
    public Button           button;
    public RectTransform    standards;
    public List<GameObject> standardList;
    public RectTransform    rect;
    public List<Image>      iconsList;
    public List<GameObject> statesList;
    public long EtapeId;
    [SerializeField] TextMeshProUGUI stageLabel;
    [SerializeField] Image activeImage;

    float refreshStateTimer;
    int type;

    void Awake(){
        stageLabel.gameObject.SetActive(false);
    }
    /// <summary>
    /// Other entries in standardList are not hidden here. Build is the method that clears them all.
    /// </summary>
    internal void SetStandard(int id) {
        for (int i = 0; i < iconsList.Count; i++) {
            iconsList[i].gameObject.SetActive(false);
        }
        standards.gameObject.SetActive(true);
        standardList[id].SetActive(true);
    }
    /// <summary>
    /// Only statesList[id] stays visible. The _type value is stored but not used to choose anything
    /// here.
    /// </summary>
    internal void SetBackType(int id, int _type = -1) {
        type = _type;
        for (int i = 0; i < statesList.Count; i++)
            statesList[i].SetActive(false);
        statesList[id].SetActive(true);

        // State 1 is treated as a light background, so the label and icons switch to black. Every
        // other state uses white.
        bool isLight = id == 1;
        stageLabel.color = isLight ? Color.black : Color.white;
        for (int i = 0; i < iconsList.Count; i++)
            iconsList[i].color = isLight ? Color.black : Color.white;
    }

    public void SetStageNumber(int number){
        stageLabel.gameObject.SetActive(true);
        stageLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_ETAPE_DETAILS_STAGE") + " " +  number;
    }

    internal void Build(EtapeSubType type) {

        for (int i = 0; i < statesList.Count; i++)
            statesList[i].SetActive(false);
        for (int i = 0; i < standardList.Count; i++)
            standardList[i].SetActive(false);
        for (int i = 0; i < iconsList.Count; i++) {
            iconsList[i].gameObject.SetActive(false);
        }
        standards.gameObject.SetActive(false);
        // Subtype values map to icons offset by one, so subtype 1 shows iconsList[0].
        iconsList[(int)type - 1].gameObject.SetActive(true);
    }

    /// <summary>
    /// A fade-out starts only when the highlight is not already fully transparent. The image is
    /// still activated, and it is never deactivated.
    /// </summary>
    internal void Deactive(){
		if(activeImage != null){
			activeImage.gameObject.SetActive(true);
			if(activeImage.color.a > 0) Coroutiner.StartCoroutine(ShowActiveIndicator(false));
		}
    }

    /// <summary>
    /// A fade-in starts only when the highlight is not already fully opaque.
    /// </summary>
    internal void Active(){
	    if (activeImage != null) {
		    activeImage.gameObject.SetActive(true);
		    if(activeImage.color.a < 1) Coroutiner.StartCoroutine(ShowActiveIndicator(true));
			}
    }

    IEnumerator ShowActiveIndicator(bool show = true){
        float timer = 0.12f;
        while(timer >= 0){
            timer -= Time.deltaTime;
            // The loop runs for 0.12 s but divides by 0.2. A fade-in therefore starts near alpha
            // 0.4 and reaches about 1, and a fade-out starts near 0.6 and reaches about 0. With
            // 0.02 s frames, the first fade-in step gives timer 0.10 and alpha 0.5.
            float alpha = show? 1 - timer / 0.2f : timer / 0.2f;
					if (activeImage != null) {
						activeImage.color = new Color(activeImage.color.r, activeImage.color.g, activeImage.color.b, alpha);
					}
            yield return null;
        }
				// The last frame can overshoot 0 or 1, so the alpha is snapped to its exact end
				// value. The null checks skip the update if the image has been destroyed mid-fade.
				if (activeImage != null) {
					activeImage.color = new Color(activeImage.color.r, activeImage.color.g, activeImage.color.b, show ? 1 : 0);
				}
        yield return null;
    }
}
