/*
 * Sets the text of the TextMeshProUGUI on this object to the translation of the configured key.
 * This happens once in Start and is not refreshed afterwards.
 */
using UnityEngine;
using TMPro;
using Zenject;

namespace Selrolor.Social.Clans
{
    [RequireComponent(typeof(TextMeshProUGUI))]
	public class LocalizeMe : MonoBehaviour
	{
		[SerializeField]
		private LocKey locKey;
        [Inject]
        ILocalizationService LocalizationService { get; set; }

		void Start()
		{
			var textMesh = GetComponent<TextMeshProUGUI>();

			textMesh.text = LocalizationService.GetTranslationByKey((int)locKey);
		}
	}
}
