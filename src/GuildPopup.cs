using LanviMex.Utils;
using static DorvaDex.AbstractManagers;
using System;
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// One row in a guild list. Optional fields may be left unassigned in a prefab, so each is
/// null-checked before use.
/// </summary>
public class GuildEntry : MonoBehaviour
{
	public TextMeshPro GuildNameText;
	public TextMeshPro MembersText;
	public GameObject GuildTypePanel;
	public TextMeshPro GuildTypeText;
	public TextMeshPro DescriptionText;
	public TextMeshPro ActiveMembersText;
	public PVPTierBar RankPanel;
	public tk2dSprite BadgeIcon;
	public GameObject JoinButton;

	public bool ForceShowGuildType = false;

	public void init(ServiceGuildData guildData)
	{
		model = guildData;

		GuildNameText.text = model.Name;
		if (MembersText != null)
		{
			MembersText.text = $"{LocalizationUtil.getLocalizedString("UI Text/Members:")} {model.MemberCount}/{model.MaxMembers}";
		}

		// If both counts are integers this divides as integers and truncates before RoundToInt
		// runs, e.g. 95/20 gives 4, not 5. A MaxMembers of zero would throw in that case.
		int rank = Mathf.RoundToInt(model.TotalMemberRank / model.MaxMembers);

		if (RankPanel != null)
		{
			RankPanel.initialize(Managers.Arena.GetRankData(rank), model.TotalMemberRank);
		}

		if (DescriptionText != null)
		{
			DescriptionText.text = model.Message;
		}

		if (ActiveMembersText != null)
		{
			ActiveMembersText.text = $"{LocalizationUtil.getLocalizedString("UI Text/Active Members:")} {model.ActiveMemberCount}/{model.MemberCount}";
		}

		// Hidden first so that only the recruitment cases below can turn it back on.
		if (JoinButton != null)
        {
			JoinButton.SetActive(false);
        }

		switch (model.RecruitmentStatus)
        {
			case ServiceGuildData.RECRUITMENT_OPEN:
				if (GuildTypeText != null)
                {
					GuildTypeText.text = " <color=green>" + LocalizationUtil.LocalizeUI("Public") + "</color>";
                }
				// Join is offered on a public guild only while the player has no guild.
				if (JoinButton != null && Managers.Guild.Guild == null)
                {
					JoinButton.SetActive(true);
                }
				break;
			case ServiceGuildData.RECRUITMENT_INVITE:
				if (GuildTypeText != null)
                {
					GuildTypeText.text = " <color=yellow>" + LocalizationUtil.LocalizeUI("Invite Only") + "</color>";
                }
				// For invite-only guilds, Join shows only when a pending invite from this guild
				// exists.
				if (JoinButton != null && Managers.Guild.Guild == null && Managers.Guild.Invites != null)
				{
					JoinButton.SetActive(Managers.Guild.Invites.Any(x => x.GuildID == model.GuildID));
				}
				break;
			case ServiceGuildData.RECRUITMENT_CLOSED:
				if (GuildTypeText != null)
                {
					GuildTypeText.text = " <color=red>" + LocalizationUtil.LocalizeUI("Closed") + "</color>";
                }
				break;
        }

		// The panel hides when the type text is empty, for example for a status not handled above,
		// if the text starts empty. Text from an earlier init is not cleared here.
		if (GuildTypePanel != null && GuildTypeText != null)
		{
			GuildTypePanel.SetActive(GuildTypeText.text != string.Empty);
		}

		if (BadgeIcon != null)
		{
			BadgeIcon.SetSprite(Managers.Guild.GetIcon(guildData.Icon).Name);
		}
	}

	private ServiceGuildData model;
	private System.Action<ServiceGuildData> _OnDetailsAction;
	private System.Action<ServiceGuildData> _OnJoinAction;

	public void setOnDetailsAction(System.Action<ServiceGuildData> callback)
	{
		_OnDetailsAction = callback;
	}

	public void OnDetails()
	{
		if (_OnDetailsAction != null)
		{
			_OnDetailsAction(model);
		}
	}

	public void setOnJoinAction(System.Action<ServiceGuildData> callback)
	{
		_OnJoinAction = callback;
	}

	public void OnJoin()
	{
		if (_OnJoinAction != null)
		{
			_OnJoinAction(model);
		}
	}
}

/// <summary>
/// One pending invitation. The callbacks get this view rather than the data, so the handler can
/// remove the row itself.
/// </summary>
public class GuildInvite : MonoBehaviour
{
	public TextMeshPro GuildNameText;
	public TextMeshPro MembersText;
	public PVPTierBar RankPanel;
	public TextMeshPro InviteText;
	public tk2dSprite BadgeIcon;

	public ServiceGuildInviteData model { get; private set; }
	private System.Action<GuildInvite> _OnDetailsAction;
	private System.Action<GuildInvite> _OnAcceptAction;
	private System.Action<GuildInvite> _OnRejectAction;

	public void init(ServiceGuildInviteData inviteData)
	{
		model = inviteData;

		GuildNameText.text = model.GuildName;
		MembersText.text = $"{LocalizationUtil.LocalizeUI("Members:")} {model.MemberCount}/{model.MaxMembers}";

		// Same average-rank calculation as GuildEntry, with the same integer truncation and
		// zero-divisor case.
		int rank = Mathf.RoundToInt(model.TotalMemberRank / model.MaxMembers);

		if (RankPanel != null)
		{
			RankPanel.initialize(Managers.Arena.GetRankData(rank), model.TotalMemberRank);
		}

		// The second argument is the fallback text, and "{x}" is swapped for the inviter's name.
		string invite = LocalizationUtil.getLocalizedString("Messages/Guild Invite Message", "{x} invited you.");
		invite = invite.Replace("{x}", model.InviterName);
		InviteText.text = invite;
	}

	public void setOnDetailsAction(System.Action<GuildInvite> callback)
	{
		_OnDetailsAction = callback;
	}

	public void OnDetails()
	{
		if (_OnDetailsAction != null)
		{
			_OnDetailsAction(this);
		}
	}

	public void setOnAcceptAction(System.Action<GuildInvite> callback)
	{
		_OnAcceptAction = callback;
	}

	public void OnAccept()
	{
		if (_OnAcceptAction != null)
		{
			_OnAcceptAction(this);
		}
	}

	public void setOnRejectAction(System.Action<GuildInvite> callback)
	{
		_OnRejectAction = callback;
	}

	public void OnReject()
	{
		if (_OnRejectAction != null)
		{
			_OnRejectAction(this);
		}
	}
}

/// <summary>
/// One member row with last-seen status and, in admin mode, promote, demote and kick controls.
/// </summary>
public class GuildMemberEntry : MonoBehaviour
{
	public tk2dSprite Portrait;
	public TextMeshPro NameText;
	public TextMeshPro LevelText;
	public PVPTierBar RankPanel;
	public TextMeshPro OnlineStatusText;
	public TextMeshPro RoleText;
	public tk2dUIItem ChallengeButton;
	public GameObject AdminPanel;
	public tk2dUIItem PromoteButton;
	public tk2dUIItem DemoteButton;
	public tk2dUIItem KickButton;

	public void init(ServiceGuildMemberData memberData, bool adminMode)
	{
		model = memberData;

		NameText.text = model.Name;
		RankPanel.initialize(Managers.Arena.GetRankData(model.PVPRank), model.PVPRank);
		var card = Managers.Card.GetCardByID( model.CommanderID );
		if ( (card != null) )
		{
			ScreenUtil.SetSprite(this.Portrait, card.LeaderPictureHUD, card.BundleID, "LeadersBosses");
		}
		LevelText.text = model.Level.ToString();
		// Time since the member's last update. A future timestamp gives a negative span, which
		// falls through to "Online".
		TimeSpan t = TimeSpan.FromSeconds(GameTime.seconds - model.LastUpdateTime);
		// Thresholds are checked from largest to smallest, so the first match wins. Over 99 days
		// shows Absent, 2 to 99 days shows "N days", 1 day shows "1 day", 2 to 23 hours shows "N
		// hours", 1 hour shows "1 hour", 2 to 59 minutes shows "N minutes", and anything under 2
		// minutes shows Online.
		if (t.TotalDays > 99)
		{
			OnlineStatusText.text = LocalizationUtil.LocalizeUI("Absent");
			OnlineStatusText.color = Color.red;
		}
		else if (t.TotalDays >= 2)
		{
			OnlineStatusText.text = LocalizationUtil.LocalizeUI("{0} days").Replace("{0}", t.Days.ToString());
			OnlineStatusText.color = Color.red;
		}
		else if (t.Days > 0)
		{
			OnlineStatusText.text = LocalizationUtil.LocalizeUI("{0} day").Replace("{0}", t.Days.ToString());
			OnlineStatusText.color = Color.red;
		}
		else if (t.Hours > 1)
		{
			OnlineStatusText.text = LocalizationUtil.LocalizeUI("{0} hours").Replace("{0}", t.Hours.ToString());
			OnlineStatusText.color = Color.yellow;
		}
		else if (t.Hours > 0)
		{
			OnlineStatusText.text = LocalizationUtil.LocalizeUI("{0} hour").Replace("{0}", t.Hours.ToString());
			OnlineStatusText.color = Color.yellow;
		}
		else if (t.Minutes > 1)
		{
			OnlineStatusText.text = LocalizationUtil.LocalizeUI("{0} minutes").Replace("{0}", t.Minutes.ToString());
			OnlineStatusText.color = Color.green;
		}
		else
		{
			OnlineStatusText.text = LocalizationUtil.LocalizeUI("Online");
			OnlineStatusText.color = Color.green;
		}

		switch (model.Role)
		{
			case ServiceGuildMemberData.ROLE_LEADER:
				RoleText.text = LocalizationUtil.LocalizeUI("Leader");
				break;
			case ServiceGuildMemberData.ROLE_OFFICER:
				RoleText.text = LocalizationUtil.LocalizeUI("Officer");
				break;
			default:
				RoleText.text = LocalizationUtil.LocalizeUI("Member");
				break;
		}

		// Challenge shows only for a real user ID and never for the local player.
		ChallengeButton.gameObject.SetActive(model.UserID > 0 && !(Managers.Player.UserID == model.UserID));

		// Visibility is set from adminMode first, then narrowed by the target member's role.
		AdminPanel.SetActive(adminMode);

		if (adminMode)
		{
			switch (model.Role)
			{
				case ServiceGuildMemberData.ROLE_LEADER:
					//I can't be my own boss
					AdminPanel.SetActive(false);
					break;
				case ServiceGuildMemberData.ROLE_OFFICER:
					//If I'm the leader, I can edit the officers
					AdminPanel.SetActive(Managers.Guild.PlayerIsLeader);
					// The panel shows for officers only when the viewer is the leader. Officers
					// can be promoted or demoted but not kicked here.
					PromoteButton.gameObject.SetActive(true);
					DemoteButton.gameObject.SetActive(true);
					KickButton.gameObject.SetActive(false);
					break;
				default:
					//If I'm an officer or a leader, I can edit members
					AdminPanel.SetActive(Managers.Guild.PlayerIsOfficer || Managers.Guild.PlayerIsLeader);
					PromoteButton.gameObject.SetActive(true);
					DemoteButton.gameObject.SetActive(false);
					KickButton.gameObject.SetActive(true);
					break;
			}
		}
	}

	private ServiceGuildMemberData model;
	private System.Action<ServiceGuildMemberData> _OnPromoteAction;
	private System.Action<ServiceGuildMemberData> _OnDemoteAction;
	private System.Action<ServiceGuildMemberData> _OnChallengeAction;

	public void setOnPromoteAction(System.Action<ServiceGuildMemberData> callback)
	{
		_OnPromoteAction = callback;
	}

	public void setOnDemoteAction(System.Action<ServiceGuildMemberData> callback)
	{
		_OnDemoteAction = callback;
	}

	public void setOnChallengeAction(System.Action<ServiceGuildMemberData> callback)
	{
		_OnChallengeAction = callback;
	}

	public void OnPromote()
	{
		if (_OnPromoteAction != null)
		{
			_OnPromoteAction(model);
		}
	}

	public void OnDemote()
	{
		if (_OnDemoteAction != null)
		{
			_OnDemoteAction(model);
		}
	}

	public void OnChallenge()
	{
		if (_OnChallengeAction != null)
		{
			_OnChallengeAction(model);
		}
	}

	public void OnPortraitClick()
	{
		Managers.Popup.Load<PlayerProfilePopup>(null).Init(model.UserID).Show();
	}
}

/// <summary>
/// Shows one guild perk and how close the current guild is to its active-member requirement.
/// </summary>
public class GuildPerkEntry : MonoBehaviour
{
	public TextMeshPro DescriptionText;
	public TextMeshPro RequirementsText;
	public tk2dUIProgressBar PerkProgress;

	private ServiceGuildBonusData model;

	public void init(ServiceGuildBonusData bonusData)
	{
		model = bonusData;

		// GoldBonus is a fraction, e.g. 0.15 becomes "15".
		int currencyBonusPercent = Mathf.RoundToInt(bonusData.GoldBonus * 100);
		string currencyBonusText = LocalizationUtil.getLocalizedString("Messages/Guild Earn Coins Perk", "Earn {x}% More Coins");
		currencyBonusText = currencyBonusText.Replace("{x}", currencyBonusPercent.ToString());
		DescriptionText.text = currencyBonusText;

		currencyBonusText = LocalizationUtil.getLocalizedString("Messages/Guild Perk Member Requirment", "Have {x} or more active members");
		currencyBonusText = currencyBonusText.Replace("{x}", bonusData.ActiveMembers.ToString());
		RequirementsText.text = currencyBonusText;

		// MaxValue must be set before Value, so the bar fills against the required member count.
		PerkProgress.MaxValue = bonusData.ActiveMembers;

		// With no guild the bar is emptied and the count text is hidden.
		if (Managers.Guild.Guild == null)
		{
			PerkProgress.Percent = 0;
			PerkProgress.progressText.gameObject.SetActive(false);
		}
		else
		{
			PerkProgress.Value = Managers.Guild.Guild.ActiveMemberCount;
			PerkProgress.progressText.gameObject.SetActive(true);
		}
	}
}
