/*
 * Drives one bike stat panel with a main fill bar and a preview fill bar, each sized by setting
 * anchorMax.x to a normalized 0–1 value. There is also a current/max label and a "+influence"
 * label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DG.Tweening.Core;

public class StatsPanelView : MonoBehaviour {

	public BikeParamType panelType;

	public TextMeshProUGUI statsLabel;
	public TextMeshProUGUI value;
	public TextMeshProUGUI plus;

	public RectTransform fill;
	public RectTransform tempFill;
	public RectTransform fillArea;

	private float maxWidth;

	private int paramValue;
	private bool shouldUpdate;

	void Awake()
	{
		maxWidth = fill.rect.width;
	}

	public void UpdateStats(float paramValue, float maxValue, float normalValue, float delay = 0.0f)
	{
		UpdateBar(normalValue, delay);

		value.text = paramValue.ToString() + "/" + maxValue.ToString();
	}

	public void UpdateBar(float normalValue, float delay = 0.0f)
	{
		// DOKill(true) completes running tweens before the bar is set, so no late tween changes it
		// afterwards.
		tempFill.DOKill(true);
		fill.DOKill(true);
		fill.anchorMax = new Vector2(normalValue, fill.anchorMax.y);
	}

	public void UpdateTempBar(float normalValue, float influence, float delay = 0.0f)
	{
		tempFill.DOKill(true);
		tempFill.anchorMax = new Vector2(normalValue, tempFill.anchorMax.y);
		tempFill.DOAnchorPos(new Vector2(0, 0), 0.3f).SetDelay(delay);

		// The plus label appears only for a positive influence. Zero or a negative value hides it.
		if (influence > 0)
		{
			plus.gameObject.SetActive(true);
			plus.text = "+" + influence.ToString();
		}
		else
		{
			plus.gameObject.SetActive(false);
		}
	}

	public void ResetTempBar(float delay = 0.0f)
	{
		plus.gameObject.SetActive(false);
		// DOKill(false) stops the preview tweens where they are, without completing them, before
		// the bar is cleared.
		tempFill.DOKill(false);
		tempFill.anchorMax = new Vector2(0, tempFill.anchorMax.y);
		tempFill.DOAnchorPos(new Vector2(0, 0), 0.6f).SetDelay(delay);
	}
}
