// Stand-in for 2D Toolkit's tk2dUIItem and tk2dUITouch: no input is read; Press/Release/Exit raise the item's events and click message.
using System;
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
	public GameObject sendMessageTarget;
	public string SendMessageOnClickMethodName = "";

	public event Action OnDown;
	public event Action OnClick;
	public event Action OnRelease;
	public event Action<tk2dUIItem> OnDownUIItem;
	public event Action<tk2dUIItem> OnUpUIItem;
	public event Action<tk2dUIItem> OnClickUIItem;
	public event Action<tk2dUIItem> OnReleaseUIItem;

	public tk2dUITouch Touch { get; private set; }
	public bool IsPressed { get; private set; }

	public void Press(tk2dUITouch touch)
	{
		if (!isActiveAndEnabled) return;
		Touch = touch;
		IsPressed = true;
		if (OnDown != null) OnDown();
		if (OnDownUIItem != null) OnDownUIItem(this);
	}

	public void Exit()
	{
		if (!IsPressed) return;
		IsPressed = false;
		if (OnUpUIItem != null) OnUpUIItem(this);
	}

	public void Release()
	{
		if (IsPressed)
		{
			IsPressed = false;
			if (OnUpUIItem != null) OnUpUIItem(this);
			if (OnClick != null) OnClick();
			if (OnClickUIItem != null) OnClickUIItem(this);
			if (!string.IsNullOrEmpty(SendMessageOnClickMethodName))
				(sendMessageTarget != null ? sendMessageTarget : gameObject).SendMessage(SendMessageOnClickMethodName, this, SendMessageOptions.DontRequireReceiver);
		}
		if (OnRelease != null) OnRelease();
		if (OnReleaseUIItem != null) OnReleaseUIItem(this);
	}
}

public struct tk2dUITouch
{
	public Vector2 position;
	public Vector2 deltaPosition;
}
