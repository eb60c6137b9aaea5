/*
 * Animation that is built against a target element and played in or out.
 */
using UnityEngine;
using UIManager;

namespace UIManager {
	public interface ITransition
	{
		void Build(InteractiveElement target);
		void TransitionIn();
		void TransitionOut();
	}
}
