/*
 * Shows a message, or shows an error message that is also logged.
 */
using UnityEngine;

namespace Selrolor.UI {
	public interface IPopup
	{
		void Show(string _message);
		void ShowAndLogError(string _errorMessage);
	}
}
