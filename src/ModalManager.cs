using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the scene's modals and hands them out by name. Instance is null until a scene with a
/// ModalManager has woken it, and again once that scene is gone.
/// </summary>
public class ModalManager : MonoBehaviour
{
	public static ModalManager Instance;

	public List<AbstractModalController> modals = new List<AbstractModalController>();

	void Awake()
	{
		Instance = this;
		// An empty list falls back to the modals placed under this object.
		if (modals == null || modals.Count == 0)
		{
			modals = new List<AbstractModalController>(GetComponentsInChildren<AbstractModalController>(true));
		}
	}

	// The menu's screen manager wakes every modal as the scene starts; those not opened since are
	// hidden. A scene without it (the start's consent gate) shows what it switches on itself.
	void Start()
	{
		if (ScreenManager.Instance as TDFScreenManager == null)
		{
			return;
		}
		foreach (AbstractModalController modal in modals)
		{
			if (modal != null && !modal.IsStillOpen())
			{
				modal.gameObject.SetActive(false);
			}
		}
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>
	/// The modal whose GameObject has this name, or null when there is none or it is not a T.
	/// </summary>
	public T GetModal<T>(string name) where T : AbstractModalController
	{
		foreach (AbstractModalController modal in modals)
		{
			if (modal != null && modal.name == name)
			{
				return modal as T;
			}
		}
		return null;
	}
}

/// <summary>
/// Names of modals looked up by code rather than by a literal.
/// </summary>
public enum ModalNames
{
	MergeModal
}
