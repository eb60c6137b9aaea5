/*
 * Holds the inspector settings and prefab references for cross-promo and turns them into a running
 * SelrolorCrossPromo.Instance. It also exposes the popup and bubble prefabs through static fields.
 */
using UnityEngine;

namespace Selrolor.CrossPromo
{
    using CrossPromoInternal;
    /// <summary>
    /// Scene bootstrap. Every Awake refreshes the static prefab references, but only the first one
    /// creates and initializes SelrolorCrossPromo.Instance.
    /// </summary>
    public class SelrolorCrossPromoConfig : MonoBehaviour
	{
		[SerializeField] private string playliveServerAddress = "https://pv2.server.example";
		[SerializeField] private string playliveAppId = "YOUR_APP_ID";
		[SerializeField] private string playliveFileLabelWithCrossPromoConfig = "SelrolorCrossPromoConfig";
		[SerializeField] private bool usePlayliveInitFromPlugin;
		[SerializeField] private int playliveFileVersion;
		[SerializeField] private bool loggingEnabled;

		[SerializeField] private GameObject handlerPrefab;
		[SerializeField] private GameObject popupPrefab;
		[SerializeField] private GameObject bubblePrefab;

		public static GameObject SelrolorCrossPromoPopupUIPrefab;
		public static GameObject SelrolorCrossPromoBubbleUIPrefab;

		void Awake()
		{
			// The serialized playliveFileVersion is overwritten with 129 on every Awake, so the
			// inspector value is never passed on.
			playliveFileVersion = 129;
			SelrolorCrossPromoPopupUIPrefab = popupPrefab;
			SelrolorCrossPromoBubbleUIPrefab = bubblePrefab;

			if (SelrolorCrossPromo.Instance == null)
			{
				GameObject go = Instantiate(handlerPrefab);
				// GetComponent returns null if the handler prefab lacks a SelrolorCrossPromo
				// component, and the Init call below would then fail.
				SelrolorCrossPromo.Instance = go.GetComponent<SelrolorCrossPromo>();
				SelrolorCrossPromo.Instance.Init(usePlayliveInitFromPlugin, playliveServerAddress, playliveAppId, playliveFileLabelWithCrossPromoConfig, playliveFileVersion, loggingEnabled);
			}
		}
	}
}
