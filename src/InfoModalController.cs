using System.Collections.Generic;
using TMPro;
using TdF.Localization;
using UnityEngine;
using Selrolor.TdF;

/// <summary>
/// Builds the credits list from localization keys, one instantiated line per entry.
/// </summary>
public class InfoModalController : MonoBehaviour 
{
	public GameObject PrefabLine;
	public GameObject PrefabTitleLine;
	public RectTransform ListContainer;

	void Start()
	{
		// Order sets the layout. Empty entries produce blank lines as spacing, after looking up
		// the empty key.
		List<string> lines = new List<string>();

		// main title
		lines.Add("ID_CREDITS_BIG_TITLE");				// Title
		lines.Add("ID_CREDITS_BIG_LABEL");				// Description
		lines.Add("");									// placeholder for spacing
		lines.Add("");									// placeholder for spacing

		// contact
		lines.Add("ID_CREDITS_CONTACT_TITLE");			// Title
		lines.Add("ID_CREDITS_CONTACT_LABEL");			// Description
		lines.Add("");									// placeholder for spacing
		lines.Add("");									// placeholder for spacing

		lines.Add("ID_CREDITS_START_TITLE");			// Title
		lines.Add("");				
		lines.Add("");									// placeholder for spacing

		lines.Add("ID_CREDITS_TITLE_1");				// Title
		lines.Add("ID_CREDITS_LABEL_1");				// Description
		lines.Add("ID_CREDITS_TEXT_1");					// Data
		lines.Add("ID_CREDITS_LABEL_2");				// Description
		lines.Add("ID_CREDITS_TEXT_2");					// Data
		lines.Add("ID_CREDITS_LABEL_3");				// Description
		lines.Add("ID_CREDITS_TEXT_3");					// Data
		lines.Add("");									

		lines.Add("ID_CREDITS_TITLE_2");				// Title
		lines.Add("ID_CREDITS_LABEL_5");				// Description
		lines.Add("ID_CREDITS_TEXT_5");					// Data
		lines.Add("ID_CREDITS_LABEL_6");				// Description
		lines.Add("ID_CREDITS_TEXT_6");					// Data
		lines.Add("ID_CREDITS_LABEL_7");				// Description
		lines.Add("ID_CREDITS_TEXT_7");					// Data
		lines.Add("ID_CREDITS_LABEL_8");				// Description
		lines.Add("ID_CREDITS_TEXT_8");					// Data
		lines.Add("ID_CREDITS_LABEL_11");				// Description
		lines.Add("ID_CREDITS_TEXT_11");				// Data
		lines.Add("ID_CREDITS_LABEL_12");				// Description
		lines.Add("ID_CREDITS_TEXT_12");				// Data
		lines.Add("ID_CREDITS_LABEL_13");				// Description
		lines.Add("ID_CREDITS_TEXT_13");				// Data
		lines.Add("ID_CREDITS_LABEL_14");				// Description
		lines.Add("ID_CREDITS_TEXT_14");				// Data
		lines.Add("ID_CREDITS_LABEL_15");				// Description
		lines.Add("ID_CREDITS_TEXT_15");				// Data

		for (int i = 0; i < lines.Count ; i++)
		{
			// Any key containing TEXT uses the title prefab, so the data rows are the ones drawn
			// in the title style. Renaming keys changes their style.
			GameObject prefab = PrefabLine;

			if (lines[i].Contains("TEXT"))
			{
				prefab = PrefabTitleLine;
			}

			var gameObj = Instantiate(prefab);
			gameObj.GetComponentInChildren<TextMeshProUGUI>().text = Singleton<LocalizationManager>.Instance.GetLocalizedString(lines[i]);
			// worldPositionStays is false so the line takes the container's layout space instead
			// of keeping its prefab world transform.
			gameObj.transform.SetParent(ListContainer, false);
		}
	}
}
