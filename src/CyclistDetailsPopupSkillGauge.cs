/*
 * Sets one skill row: a localized name, the rounded value copied to a shadow label, and two bars
 * stretched by their right anchor to a fraction of the maximum skill rating. The second bar
 * reaches skill plus training effect; for example, a skill at half the maximum fills the first bar
 * halfway.
 */
using TdF.Localization;
using UnityEngine;
using UnityEngine.UI;

public class CyclistDetailsPopupSkillGauge : MonoBehaviour
{
	[SerializeField]
	private TMPro.TextMeshProUGUI skillLabel;
	[SerializeField]
	private TMPro.TextMeshProUGUI skillValueLabel;
	[SerializeField]
	private TMPro.TextMeshProUGUI skillValueShadowLabel;
	[SerializeField]
	private Image skillValueGauge;
	[SerializeField]
	private Image skillTrainingEffectGauge;

	public void SetValues(string locId, float skillValue, float trainingEffectValue)
	{
		this.skillLabel.text = LocalizationManager.Instance.GetLocalizedString(locId);
		this.skillValueLabel.text = skillValue.ToString("0");
		this.skillValueShadowLabel.text = this.skillValueLabel.text;

		// Clamp01 keeps each bar inside its parent even when a value exceeds the maximum or is
		// negative. The position is reset to zero so the bar sits exactly on its anchors.
		this.skillValueGauge.rectTransform.anchorMax = new Vector2(Mathf.Clamp01(skillValue / SimpleBalanceData.MAX_CYCLIST_SKILL_RATING), 1f);
		this.skillValueGauge.rectTransform.anchoredPosition = new Vector2(0f, 0f);

        this.skillTrainingEffectGauge.rectTransform.anchorMax = new Vector2(Mathf.Clamp01((skillValue + trainingEffectValue) / SimpleBalanceData.MAX_CYCLIST_SKILL_RATING), 1f);
        this.skillTrainingEffectGauge.rectTransform.anchoredPosition = new Vector2(0f, 0f);
	}
}
