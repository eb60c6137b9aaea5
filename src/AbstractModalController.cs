using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of the modals. Confirm and cancel close the modal first and then run the callback that
/// the opener set; opened tells whether the modal is showing.
/// </summary>
public class AbstractModalController : InteractiveElement
{
	public Button buttonClose;
	public Button confirmButton;
	[SerializeField]
	protected TextMeshProUGUI bodyTextMesh;

	public Action confirmCallback;
	public Action cancelCallback;

	protected bool opened;

	public virtual void Start()
	{
	}

	protected virtual void Update()
	{
	}

	public override void Open(UnityEngine.Object param = null)
	{
		opened = true;
		base.Open(param);
	}

	public override void Close(UnityEngine.Object param = null)
	{
		opened = false;
		base.Close(param);
		if (ScreenManager != null)
		{
			ScreenManager.CloseInteractiveElement();
		}
	}

	public virtual void onConfirm()
	{
		Close();
		if (confirmCallback != null)
		{
			confirmCallback();
		}
	}

	public virtual void onCancel()
	{
		Close();
		if (cancelCallback != null)
		{
			cancelCallback();
		}
	}

	public bool IsStillOpen()
	{
		return opened;
	}

	public void SetBodyText(string text)
	{
		if (bodyTextMesh != null)
		{
			bodyTextMesh.text = text;
		}
	}
}
