/*
 * Single integer accessor; list providers return elements of this type.
 */
using UnityEngine;

namespace Selrolor.UI {
	public interface IGetNumber
	{
		int GetNumber();
	}
}
