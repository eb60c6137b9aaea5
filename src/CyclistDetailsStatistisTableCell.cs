/*
 * Fills one row of the cyclist statistics table for one competition: a background colour, a
 * best-rank label, the competition name, a participation count and the competition logo. The
 * background is picked from two colour pairs: the special pair when the best rank is 1, otherwise
 * the default pair. The boolean argument chooses which colour of the pair is used, which lets the
 * caller alternate row colours.
 */
using Selrolor.TdF;
using System;
using TdF.Localization;
using TdF.ResourcesManagement;
using TdF.ResourcesManagement.Loading;
using UnityEngine;
using UnityEngine.UI;
public class CyclistDetailsStatistisTableCell : MonoBehaviour
{
    [SerializeField]
    private TMPro.TextMeshProUGUI competitionNameLabel;
    [SerializeField]
    private TMPro.TextMeshProUGUI participationCountLabel;
    [SerializeField]
    private TMPro.TextMeshProUGUI bestRankLabel;
    [SerializeField]
    private Image background;
    [SerializeField]
    private Image logo;
    [SerializeField]
    private Color defaultBackgroundColor1;
    [SerializeField]
    private Color defaultBackgroundColor2;
    [SerializeField]
    private Color specialBackgroundColor1;
    [SerializeField]
    private Color specialBackgroundColor2;

    public void Setup(bool backgroundColor, int bestRank, int participationCount, CompetitionStaticData competitionStaticData)
    {
        if (bestRank == 1)
        {
            background.color = backgroundColor ? specialBackgroundColor1 : specialBackgroundColor2;
        }
        else
        {
            background.color = backgroundColor ? defaultBackgroundColor1 : defaultBackgroundColor2;
        }

        // Ranks of 0 or below, such as the caller's -1 for "no record", show "-". Rank 1 is shown
        // in a gold colour tag, and any other rank is shown as plain rank text.
        if (bestRank <= 0)
        {
            this.bestRankLabel.text = "-";
        }
        else if(bestRank == 1)
	    {
            this.bestRankLabel.text = "<color=#FFD400FF>" + Helpers.GetRankText(bestRank) + "</color>";
	    }
	    else
	    {
            this.bestRankLabel.text = Helpers.GetRankText(bestRank);
	    }
        
        this.competitionNameLabel.text = competitionStaticData.Name;
        // The "{1}" placeholder is replaced by the count on a new line, so the number appears
        // below the localized wording.
        this.participationCountLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_STATISTICS_PARTICIPATIONS").Replace("{1}", "\n" + participationCount.ToString());
        SpriteLoader.LoadSprite(this.logo, competitionStaticData.LogoImageAssetBundle, competitionStaticData.LogoImageName, false, false);
    }
}
