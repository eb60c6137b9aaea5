/*
 * A reusable yes/no modal. Setup fills whichever labels are assigned, shows or hides the cancel
 * button, the corner close button, the whole-popup confirm targets and the image, stores the
 * result callback and then opens. CustomConfirm and CustomCancel first run the base class handler
 * and then report true or false to that callback. Closing only disables the popup.
 */
using UIManager;
using UnityEngine;

using TMPro;

public class GenericConfirmationPopup : AbstractModalController
{
    public TextMeshProUGUI Title;
    public TextMeshProUGUI Description;
    public TextMeshProUGUI ConfirmButtonLabel;
    public TextMeshProUGUI CancelButtonLabel;

    [SerializeField]
    System.Collections.Generic.List<GameObject> confirmButtonInWholePopup = null;
    [SerializeField]
    GameObject closeButtonInCorner = null;
    [SerializeField]
    GameObject image = null;

    /// <summary>
    /// Gets true from CustomConfirm and false from CustomCancel. Each Setup call replaces it, and
    /// it may be null.
    /// </summary>
    System.Action<bool> customConfirmationCallback;

    public void Setup(string _title, string _description, string _confirmText, string _cancelText, System.Action<bool> _customConfirmationCallback, bool showCancelButton = true, bool showCloseButton = false, bool confirmationOnWholePopup = false, bool showPersonImage = false)
    {
        if (Title != null)
        {
            Title.text = _title;
        }
        if (Description != null)
        {
            Description.text = _description;
        }
        if (ConfirmButtonLabel != null)
        {
            ConfirmButtonLabel.text = _confirmText;
        }
        if (CancelButtonLabel != null)
        {
            CancelButtonLabel.text = _cancelText;
        }
        customConfirmationCallback = _customConfirmationCallback;

        // buttonClose is inherited from the base modal; here it acts as the cancel button.
        if (buttonClose != null)
        {
            buttonClose.gameObject.SetActive(showCancelButton);
        }
        if (closeButtonInCorner != null)
        {
            closeButtonInCorner.SetActive(showCloseButton);
        }

        // Every listed object takes the same flag, so the whole popup can act as one confirm
        // target. Null entries are skipped.
        if (confirmButtonInWholePopup != null)
        {
            for (int i = 0; i < confirmButtonInWholePopup.Count; ++i)
            {
                if (confirmButtonInWholePopup[i] != null)
                {
                    confirmButtonInWholePopup[i].SetActive(confirmationOnWholePopup);
                }
            }
        }

        if (image != null)
        {
            image.SetActive(showPersonImage);
        }

        Open();
    }

    public void CustomConfirm()
    {
        // The base confirm handling runs before the caller is notified.
        onConfirm();
        if (customConfirmationCallback != null)
        {
            customConfirmationCallback.Invoke(true);
        }
    }

    public void CustomCancel()
    {
        onCancel();
        if (customConfirmationCallback != null)
        {
            customConfirmationCallback.Invoke(false);
        }
    }

    /// <summary>
    /// Unlike GenericInformationPopup, closing does not invoke the stored callback.
    /// </summary>
    public override void TransitionOut(IInteractiveElement _nextScreen = null, System.Collections.Generic.List<System.Action> callbacks = null)
    {
        Disable();
    }
}
