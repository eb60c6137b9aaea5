/*
 * Warns that storage is short. Open fills the label through Init and then opens the modal; Init
 * passes the needed and available sizes, formatted and wrapped in yellow rich-text tags, into the
 * localized template as arguments {0} and {1}.
 */
using TdF.Localization;
using TMPro;
using UnityEngine;

public class NoSpaceAvailableModalController : AbstractModalController
{
    public TextMeshProUGUI NeedSpaceLabel;

    public void Open(ulong spaceNeeded, ulong spaceAvailable)
    {
        Init(spaceNeeded, spaceAvailable);
        Open();
    }

    public void Init(ulong spaceNeeded, ulong spaceAvailable)
    {
        NeedSpaceLabel.text = string.Format(LocalizationManager.Instance.GetLocalizedString("ID_NO_SPACE_POPUP_DESC_2"),
            "<color=yellow>" + Helpers.FormatFileSize((long)spaceNeeded) + "</color>",
            "<color=yellow>" + Helpers.FormatFileSize((long)spaceAvailable) + "</color>");
    }
}
