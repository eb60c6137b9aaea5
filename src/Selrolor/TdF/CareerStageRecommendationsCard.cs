/*
 * Shows a stage recommendation card with a placeholder gearscore, a speciality icon and a
 * localized explanation, and relays taps to the callback given to Setup.
 */
using System;
using TdF.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF
{

    public class CareerStageRecommendationsCard : MonoBehaviour
	{
        [SerializeField] private TextMeshProUGUI gearscoreLabel;
        [SerializeField] private Image specialityIconShadow;
        [SerializeField] private Image specialityIcon;
        [SerializeField] private TextMeshProUGUI explanationLabel;

        private Action tappedCallback;

        public void Setup(int recommendedGearscore, CyclistType recommendedSpeciality, Action _tappedCallback)
        {
            tappedCallback = _tappedCallback;
            gearscoreLabel.text = "-";
            gearscoreLabel.color = Color.white;
            Helpers.SetSpecialityImage(recommendedSpeciality, specialityIcon);
            // The shadow copies the icon's active state, so after this line both stay hidden.
            specialityIcon.gameObject.SetActive(false);
            specialityIconShadow.gameObject.SetActive(specialityIcon.gameObject.activeSelf);
            // The "{1}" token in the localized text is replaced by the speciality name.
            explanationLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_STAGE_RECOMMENDATION_NO_RIDER").Replace("{1}", Helpers.GetSpecialityName(recommendedSpeciality));
        }

        public void Tapped()
        {
            // Tapping before Setup, or after Setup with a null callback, does nothing.
            if (tappedCallback != null)
                tappedCallback();
        }
    }
}
