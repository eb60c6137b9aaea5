/*
 * Two-button text carousel over Location elements that adds no members of its own.
 */
using UnityEngine;

namespace Selrolor.Social
{
	public class LocationCarousel : Selrolor.UI.TwoButtonsTextCarousel<Location>
	{
		
	}
}
