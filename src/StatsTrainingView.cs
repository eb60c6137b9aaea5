/*
 * Shows one stat as a text value and a horizontal bar whose right anchor is a 0 to 1 fraction of
 * its area, plus a temporary bar that DOTween slides in and out to preview a change.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StatsTrainingView : MonoBehaviour {
    
    public TextMeshProUGUI statsLabel;
    public TextMeshProUGUI valueLabel;
    public TextMeshProUGUI plus;
    public GameObject plusContainer;

    public RectTransform fill;
    public RectTransform tempFill;

    public RectTransform fillArea;

    private float maxWidth;

    int paramValue;
    bool shouldUpdate;

    private void Awake()
    {
        maxWidth = fill.rect.width;
    }

    public void UpdateStats(float paramValue, float maxValue, float normalValue, float delay = 0f)
    {
        UpdateBar(normalValue, delay);

        // For example, 40 and 100 give the label "40/100".
        this.valueLabel.text = paramValue + "/" + maxValue;
    }

    public void UpdateBar(float value, float delay = 0f)
    {
        // Completing running tweens first keeps them from overwriting the new anchor afterward.
        tempFill.DOKill(true);
        fill.DOKill(true);        
        fill.anchorMax = new Vector2(value, fill.anchorMax.y);        
    }

    public void UpdateTempBar(float normalValue, float delay = 0f)
    {
        tempFill.DOKill(true);        
        tempFill.anchorMax = new Vector2(normalValue, tempFill.anchorMax.y);

        // A zero-length tween jumps the bar to x = -350 at once; the second slides it back to 0
        // over 0.3 seconds after the delay.
        tempFill.DOAnchorPos(new Vector2(-350, 0), 0);
        tempFill.DOAnchorPos(new Vector2(0, 0), 0.3f).SetDelay(delay);

        plus.gameObject.SetActive(false);
        plusContainer.SetActive(false);
    }

    public void ResetTempBar(float delay = 0f)
    {
        plus.gameObject.SetActive(false);

        // Killing without completing leaves the bar where it stopped; it then collapses to zero
        // width and slides out to -350 over 0.6 seconds.
        tempFill.DOKill(false);        
        tempFill.anchorMax = new Vector2(0, tempFill.anchorMax.y);

        tempFill.DOAnchorPos(new Vector2(-350, 0), 0.6f).SetDelay(delay);        
    }

    internal void SetValue(float value)
    {
        // The value is floored, so 12.7 shows as "12".
        valueLabel.text = Mathf.FloorToInt(value).ToString();
    }

    internal void SetValue(string value)
    {
        valueLabel.text = value;
    }
}
