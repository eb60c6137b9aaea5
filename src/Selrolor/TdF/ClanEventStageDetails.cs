/*
 * Setup fills the stage panel from three arguments, and each one may be null. A null argument or
 * an unassigned label skips only its own part. The route and distance then keep whatever text they
 * had, while the stage icon falls back to flat and the weather text is blanked. The weather name
 * is looked up through ServiceLocator.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF
{
    /// <summary>
    /// The stage of a club event race: its name, route and distance, its type (flat, bumpy or
    /// mountainous) and the weather of the race.
    /// </summary>
    public class ClanEventStageDetails : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI eventNameLabel;
        [SerializeField] private TextMeshProUGUI routeLabel;
        [SerializeField] private TextMeshProUGUI distanceLabel;
        [SerializeField] private TextMeshProUGUI weatherLabel;
        [SerializeField] private Image stageTypeImage;
        [SerializeField] private Sprite flatIcon;
        [SerializeField] private Sprite bumpyIcon;
        [SerializeField] private Sprite mountainIcon;

        public void Setup(ClanEventData eventData, EtapeStaticData etape, WeatherConfigStaticData weather)
        {
            if (eventNameLabel != null && eventData != null && eventData.StaticDataReference != null)
            {
                eventNameLabel.text = eventData.StaticDataReference.EventName;
            }
            if (etape != null)
            {
                if (routeLabel != null)
                {
                    // The route is the start city, a spaced dash, and the end city.
                    routeLabel.text = etape.StartCity + " - " + etape.EndCity;
                }
                if (distanceLabel != null)
                {
                    // The distance is rounded to whole kilometres, so 182.6 shows as "183 km".
                    distanceLabel.text = etape.DistanceKM.ToString("0") + " km";
                }
            }
            if (stageTypeImage != null)
            {
                // A null stage, or any sub-type other than bumpy or mountain, shows the flat icon.
                stageTypeImage.sprite = etape != null && etape.SubType == EtapeSubType.NORMAL_BUMPY ? bumpyIcon
                    : etape != null && etape.SubType == EtapeSubType.NORMAL_MOUNTAIN ? mountainIcon : flatIcon;
            }
            if (weatherLabel != null)
            {
                // Null weather clears the label instead of leaving the earlier text.
                weatherLabel.text = weather != null ? ServiceLocator.Instance.Weather.GetWeatherName(weather.WeatherType) : string.Empty;
            }
        }
    }
}
