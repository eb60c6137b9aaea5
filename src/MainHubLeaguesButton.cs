using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The leagues button of the main hub; a tap runs the action it was set up with.
/// </summary>
public class MainHubLeaguesButton : MonoBehaviour
{
	[SerializeField]
	private Button button;

	private Action tapped;

	public void Setup(Action _tapped)
	{
		tapped = _tapped;
		if (button == null)
		{
			button = GetComponent<Button>();
		}
		if (button != null)
		{
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(Tapped);
		}
	}

	public void Tapped()
	{
		if (tapped != null)
		{
			tapped();
		}
	}
}
