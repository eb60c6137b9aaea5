/*
 * Builds the location picker. Each enable destroys the previous buttons and creates one
 * ClanLocationButton per location from the injected getter. Choosing a button stores that location
 * ID through the injected setter and closes the location selection view.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Selrolor.Social.Clans
{
    public class ClanLocationSelection : MonoBehaviour
    {
        [SerializeField]
        private ClanLocationButton clanLocationButtonPrefab;

        private List<ClanLocationButton> locationButtonsList = new List<ClanLocationButton>();

        [Inject]
        private ILocationGetter LocationGetter { get; set; }

        [Inject]
        private ILocationSetter LocationSetter { get; set; }

        private void OnEnable()
        {
            Location[] locations = LocationGetter.GetLocations();

            if (locationButtonsList != null)
            {
                for (int i = 0; i < locationButtonsList.Count; ++i)
                {
                    // DestroyImmediate removes the old buttons at once, so they are gone before
                    // the new ones are added under the same parent.
                    GameObject.DestroyImmediate(locationButtonsList[i].gameObject);
                }

                locationButtonsList.Clear();
            }
            else
            {
                locationButtonsList = new List<ClanLocationButton>();
            }

            foreach (Location item in locations)
            {
                ClanLocationButton locationButton = Instantiate(clanLocationButtonPrefab);
                // Assigning parent keeps world scale, so local scale is reset to one afterwards.
                locationButton.transform.parent = transform;
                locationButton.transform.localScale = Vector3.one;
                locationButton.Init(item.id, item.name, OnLocationSelected);
                locationButtonsList.Add(locationButton);
            }
        }

        private void OnLocationSelected(string _locationID)
        {
            LocationSetter.SetLocation(_locationID);
            ClanSystem.CloseView(ClanView.LocationSelection);
        }
    }
}
