using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An element shown over the screens (a modal or a panel). Opening shows it, closing hides it,
/// then runs the given callbacks and hands over to the next element if there is one.
/// </summary>
public class InteractiveElement : MonoBehaviour, UIManager.IInteractiveElement
{
	/// <summary>
	/// Set by ScreenManager.OpenInteractiveElement; an element opened directly takes the scene's.
	/// </summary>
	public ScreenManager ScreenManager;
	public Canvas container;

	public virtual void Build()
	{
		container = GetComponent<Canvas>();
	}

	public virtual void TransitionIn()
	{
		Enable();
	}

	public virtual void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, List<Action> callbacks = null)
	{
		Disable();
		if (callbacks != null)
		{
			foreach (Action callback in callbacks)
			{
				callback();
			}
		}
		if (_nextScreen != null)
		{
			_nextScreen.TransitionIn();
		}
	}

	public virtual void Enable()
	{
		if (container != null)
		{
			container.enabled = true;
		}
		gameObject.SetActive(true);
	}

	public virtual void Disable()
	{
		if (container != null)
		{
			container.enabled = false;
		}
		gameObject.SetActive(false);
	}

	public virtual void Open(UnityEngine.Object param = null)
	{
		if (ScreenManager == null) ScreenManager = ScreenManager.Instance;
		TransitionIn();
	}

	public virtual void Close(UnityEngine.Object param = null)
	{
		TransitionOut();
	}

	public Canvas getContainer()
	{
		return container;
	}
}
