/*
 * Screen element contract with in and out transitions, enable and disable, open and close taking
 * an optional parameter, and access to its Canvas.
 */
using UnityEngine;
using System.Collections.Generic;

namespace UIManager {
	public interface IInteractiveElement 
	{
		void TransitionIn();
		/// <summary>
		/// Both parameters are optional: the screen that follows and callbacks to run.
		/// </summary>
		void TransitionOut(IInteractiveElement _nextScreen = null, List<System.Action> callbacks = null);
		
		void Enable();
		void Disable();

		/// <summary>
		/// Object here resolves to UnityEngine.Object, the only imported namespace with that name.
		/// </summary>
		void Open(Object param = null);
		void Close(Object param = null);
		
		Canvas getContainer();
	}
}
