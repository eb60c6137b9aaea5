/*
 * A one-button information modal. Setup writes the title, description and button text and opens
 * the popup. The optional callback runs when the popup transitions out, just before it is
 * disabled.
 */
using UIManager;
using UnityEngine;

using System;
using TMPro;

public class GenericInformationPopup : AbstractModalController
{
    public TextMeshProUGUI Title;
    public TextMeshProUGUI Description;
    public TextMeshProUGUI ConfirmButtonLabel;
    [SerializeField]
    TextMeshProUGUI additionalTextLabel = null;

    private Action callback;

    public void Setup(string _title, string _description, string _confirmText, Action _callback = null)
    {
        // These three labels are written without null checks, so all three must be assigned.
        Title.text = _title;
        Description.text = _description;
        ConfirmButtonLabel.text = _confirmText;

        callback = _callback;

        Open();
    }

    /// <summary>
    /// A null text clears the label; if no label is assigned, the call does nothing.
    /// </summary>
    public void SetAdditionalTextLabel(string text)
    {
        if (additionalTextLabel != null)
        {
            if (text != null)
            {
                additionalTextLabel.text = text;
            }
            else
            {
                additionalTextLabel.text = string.Empty;
            }
        }
    }

    public override void TransitionOut(IInteractiveElement _nextScreen = null, System.Collections.Generic.List<System.Action> callbacks = null)
    {
        // The callback is not cleared, so it runs again on each later TransitionOut until Setup
        // replaces it.
        if (callback != null)
        {
            callback.Invoke();
        }

        Disable();
    }
}
