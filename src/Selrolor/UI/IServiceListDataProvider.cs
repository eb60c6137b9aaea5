/*
 * Passes list elements in pages, by count and first index, to a callback, and reports the total
 * element count asynchronously.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Selrolor.UI {

	public delegate void OnReceivedListCallback(List<IGetNumber> elements);
	
	public interface IServiceListDataProvider
	{
		void GetSomeElements(int _count, int _first, OnReceivedListCallback _listResultCallback);
		/// <summary>
		/// This overload adds an offset alongside the first index.
		/// </summary>
		void GetSomeElements(int _count, int offset, int _first, OnReceivedListCallback _listResultCallback);
		void GetElementCount(System.Action<int> _onElementCountReceived);
	}
}
