/*
 * Fills one guild activity line from its data. The activity type picks a localized template whose
 * placeholders take the acting user, the target user and the target's role. The time since the
 * entry is shown in its largest whole unit.
 */
using System;
using LanviMex.Utils;
using TMPro;
using UnityEngine;
using static DorvaDex.AbstractManagers;

/// <summary>
/// One line of the guild activity feed: who joined, left, was removed, promoted or demoted, and
/// how long ago.
/// </summary>
public class GuildActivityEntry : MonoBehaviour
{
	public TextMeshPro MessageText;
	public TextMeshPro TimeText;

	public void init(ServiceGuildActivityData data)
	{
		// Any role other than leader or officer reads as Member.
		string role = LocalizationUtil.LocalizeUI(data.TargetRole == ServiceGuildMemberData.ROLE_LEADER ? "Leader" : data.TargetRole == ServiceGuildMemberData.ROLE_OFFICER ? "Officer" : "Member");
		string message;
		switch (data.Type)
		{
			case ServiceGuildActivityData.TYPE_JOIN: message = LocalizationUtil.LocalizeUI("{0} joined the guild."); break;
			case ServiceGuildActivityData.TYPE_KICK: message = LocalizationUtil.LocalizeUI("{0} removed {1} from the guild."); break;
			case ServiceGuildActivityData.TYPE_LEAVE: message = LocalizationUtil.LocalizeUI("{0} left the guild."); break;
			case ServiceGuildActivityData.TYPE_PROMOTE: message = LocalizationUtil.LocalizeUI("{0} promoted {1} to {2}."); break;
			case ServiceGuildActivityData.TYPE_DEMOTE: message = LocalizationUtil.LocalizeUI("{0} demoted {1} to {2}."); break;
			// An unknown activity type leaves the message empty.
			default: message = string.Empty; break;
		}
		// The placeholders are replaced after localization, so a translation may reorder {0}, {1}
		// and {2}.
		MessageText.text = message.Replace("{0}", data.UserName).Replace("{1}", data.TargetUserName).Replace("{2}", role);

		// The largest whole unit since the entry, e.g. "3 days ago"; under a minute reads "Just now".
		TimeSpan t = TimeSpan.FromSeconds(Math.Max(0, GameTime.seconds - data.Timestamp));
		// Math.Max turns a timestamp after GameTime into zero, which reads "Just now". Only the
		// largest unit shows, e.g. 200000 seconds is 2 days 7 hours and reads "2 days ago".
		if (t.Days > 0)
		{
			TimeText.text = LocalizationUtil.LocalizeUI("{0} days ago").Replace("{0}", t.Days.ToString());
		}
		else if (t.Hours > 0)
		{
			TimeText.text = LocalizationUtil.LocalizeUI("{0} hours ago").Replace("{0}", t.Hours.ToString());
		}
		else if (t.Minutes > 0)
		{
			TimeText.text = LocalizationUtil.LocalizeUI("{0} minutes ago").Replace("{0}", t.Minutes.ToString());
		}
		else
		{
			TimeText.text = LocalizationUtil.LocalizeUI("Just now");
		}
	}
}
