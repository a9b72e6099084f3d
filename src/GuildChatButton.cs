using System;
using UnityEngine;

/// <summary>
/// Button that opens the guild chat through the action its screen sets.
/// </summary>
public class GuildChatButton : MonoBehaviour
{
	public tk2dUIItem Button;

	private Action _onAction;

	void Start()
	{
		if (Button != null)
		{
			Button.OnClick += OnTap;
		}
	}

	public void SetOnAction(Action callback)
	{
		_onAction = callback;
	}

	protected virtual void OnTap()
	{
		if (_onAction != null)
		{
			_onAction();
		}
	}
}
