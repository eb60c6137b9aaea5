/*
 * Fills a modal with a stage's name and one label per recommended rider speciality, then opens it
 * through the screen manager. Escape closes it, and leaving it only disables it without running
 * the base transition.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Recommendations for a stage: the rider specialities that suit it, one label each; labels beyond
/// the stage's list are hidden.
/// </summary>
public class CareerStageRecommendationsPopup : AbstractModalController
{
	[SerializeField]
	private TextMeshProUGUI stageNameLabel;
	[SerializeField]
	private List<TextMeshProUGUI> specialityLabels = new List<TextMeshProUGUI>();

	public EtapeStaticData StaticData { get; private set; }

	public void Setup(EtapeStaticData staticData)
	{
		StaticData = staticData;
		if (stageNameLabel != null)
		{
			stageNameLabel.text = staticData.Name;
		}
		// A stage with no list hides every speciality label. For example, three specialities and
		// five labels show the first three labels and hide the other two.
		List<CyclistType> specialities = staticData.RecommendedRiderSpecialities ?? new List<CyclistType>();
		for (int i = 0; i < specialityLabels.Count; i++)
		{
			bool shown = i < specialities.Count;
			specialityLabels[i].gameObject.SetActive(shown);
			if (shown)
			{
				specialityLabels[i].text = Helpers.GetSpecialityName(specialities[i]);
			}
		}
		ScreenManager.Instance.OpenInteractiveElement(this);
	}

	protected override void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Close();
		}
	}

	public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, List<System.Action> callbacks = null)
	{
		Disable();
	}
}
