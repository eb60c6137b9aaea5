/*
 * Maps a participation count onto a three-tier progress bar, drawn either by stretching the rect's
 * anchors or through the Image fill amount. SetObjectives must run first, since it also fetches
 * the Image used for drawing.
 */
using UnityEngine;
using UnityEngine.UI;

public class ParticipationBarManager : MonoBehaviour
{
    private Image loadingBar;

    /// <summary>
    /// Bar positions of the tier 1 and tier 2 markers; tier 3 always sits at the full bar.
    /// </summary>
    public float FirstFillAmount = 0.334f;
    public float SecondFillAmount = 0.667f;
    public bool UseAnchors;

    private int participationCount;
    int[] objectives = new int[3];

    public void SetObjectives(int first, int second, int third)
    {
        this.objectives = new int[3] { first, second, third };
        this.loadingBar = GetComponent<Image>();
    }

    public void SetParticipationCount(int newParticipationCount)
    {
        this.participationCount = newParticipationCount;
        float fillAmount = 0f;

        // A count equal to a tier falls into the lower segment and lands exactly on that tier's
        // marker; a count above tier 3 fills the bar.
        if (this.participationCount > this.objectives[2])
        {
            fillAmount = 1f;
        }
        else
            if (this.participationCount > this.objectives[1])
            {
                // Each segment is linear between its two markers. Example: markers 0.246 and
                // 0.618, tiers 3, 6 and 10, count 8: 0.618 + 0.382 × 2/4 = 0.809.
                fillAmount = this.SecondFillAmount + ((1f - this.SecondFillAmount) * ((this.participationCount - (float)this.objectives[1])/(this.objectives[2] - this.objectives[1])));
            }
            else
                if (this.participationCount > this.objectives[0])
                {
                    fillAmount = this.FirstFillAmount + (((this.SecondFillAmount) - this.FirstFillAmount) * ((this.participationCount - (float)this.objectives[0]) / (this.objectives[1] - this.objectives[0])));
                }
                else
                {
                    fillAmount = (float)(this.FirstFillAmount * this.participationCount / this.objectives[0]);
                }

        if (this.UseAnchors)
        {
            this.loadingBar.rectTransform.anchorMax = new Vector2(fillAmount, 1);
            this.loadingBar.rectTransform.anchoredPosition = Vector2.zero;
        }
        else
        {
            this.loadingBar.fillAmount = fillAmount;
        }
    }
}
