using System;

/// <summary>
/// Home screen guild button: a tap runs the guild action, or the no-guild action when the player
/// has no guild.
/// </summary>
public class GuildButton : GuildChatButton
{
	private Action _onNoGuildAction;

	public void SetOnNoGuildAction(Action callback)
	{
		_onNoGuildAction = callback;
	}

	protected override void OnTap()
	{
		if (Managers.Guild.PlayerHasGuild)
		{
			base.OnTap();
		}
		else if (_onNoGuildAction != null)
		{
			_onNoGuildAction();
		}
	}
}
