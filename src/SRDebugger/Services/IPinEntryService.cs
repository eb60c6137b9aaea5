/*
 * Keypad prompt contract: it takes the required PIN as a list of digits and a message. The result
 * goes to PinEntryCompleteCallback as a single bool. IsShowingKeypad tells callers whether the
 * keypad is currently up.
 */
namespace SRDebugger.Services
{
    using SRF;
    using SRF.Service;
    using System.Collections.Generic;

    public delegate void PinEntryCompleteCallback(bool validPinEntered);

    [Service(typeof(IPinEntryService), true)]
    [RequireScriptableObject("SRDebugger/Resources/Settings/SRSettings")]
    public interface IPinEntryService
    {
        bool IsShowingKeypad { get; }

        /// <summary>
        /// allowCancel defaults to true, so a caller must pass false to stop the user from
        /// cancelling.
        /// </summary>
        void ShowPinEntry(IList<int> requiredPin, string message, PinEntryCompleteCallback callback, bool allowCancel = true);

        /// <summary>
        /// Both trailing flags are required in this overload, and every call to it is flagged
        /// obsolete.
        /// </summary>
        [System.Obsolete("blockInput param is deprecated (and ignored), please use overload without it.")]
        void ShowPinEntry(IList<int> requiredPin, string message, PinEntryCompleteCallback callback, bool blockInput, bool allowCancel);
    }
}
