using System;
using UnityEngine;

/// <summary>
/// Home screen guild button: a tap runs the guild action, or the no-guild action when the player
/// has no guild.
/// </summary>
public class GuildButton : MonoBehaviour
{
	public tk2dUIItem Button;

	private Action _onAction;
	private Action _onNoGuildAction;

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

	public void SetOnNoGuildAction(Action callback)
	{
		_onNoGuildAction = callback;
	}

	void OnTap()
	{
		Action action = Managers.Guild.PlayerHasGuild ? _onAction : _onNoGuildAction;
		if (action != null)
		{
			action();
		}
	}
}
