/*
 * One button in the location picker. Init stores a location ID and shows its name, and a click
 * hands the ID to the callback given to Init.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Zenject;

namespace Selrolor.Social.Clans
{
    public class ClanLocationButton : MonoBehaviour
    {
        [SerializeField]
        private Button button;
        [SerializeField]
        private TextMeshProUGUI location;

        private Action<string> onLocationSelected;

        private string locationID = string.Empty;

        public void Init(string _locationID, string _location, Action<string> _onLocationSelected)
        {
            locationID = _locationID;
            // Underscores become spaces for display only, e.g. "South_Africa" shows as "South
            // Africa"; the stored ID is unchanged.
            _location = _location.Replace("_", " ");
            location.text = _location;

            onLocationSelected = _onLocationSelected;
        }

        private void OnEnable()
        {
            // Rewired on each enable so exactly one listener is attached.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(OnLocationSelected);
        }

        private void OnLocationSelected()
        {
            if (onLocationSelected != null)
                onLocationSelected(locationID);
        }
    }
}
