/*
 * Loads a guild's details from the guild service and shows its summary, member list and a Join
 * button. Init hides the content and shows a loading indicator, and OnGuildInfo fills everything
 * in once the response arrives.
 */
using UnityEngine;

public class GuildDetailsPopup : Popup
{
	public GuildEntry GuildInfo;
	public tk2dUIScrollableArea MemberListScroller;
	public tk2dUILayoutContainerSizer MemberListContainer;
	public tk2dUIItem JoinButton;
	public GameObject Loading;
	public GameObject GuildMemberEntryPrefab;

	private ServiceGuildData model;

	public GuildDetailsPopup Init(int guildID)
	{
		base.Init();

		GuildInfo.gameObject.SetActive(false);
		MemberListScroller.gameObject.SetActive(false);
		// The request is asynchronous; everything except the loading indicator stays hidden until
		// OnGuildInfo runs.
		Managers.Guild.GetGuildInfo(guildID, OnGuildInfo);
		JoinButton.gameObject.SetActive(false);
		Loading.SetActive(true);

		return this;
	}

	/// <summary>
	/// Reached only after OnGuildInfo has set model. A recruitment status of 0 joins directly; any
	/// other value accepts an invite. The popup closes only when the service reports success.
	/// </summary>
	public void OnJoin()
	{
		if(model.RecruitmentStatus == 0)
		{
			Managers.Guild.JoinGuild(model.GuildID, (JoinGuildResponse r)=>
			{
				if(r.Response.Result)
					{ Hide(); }
			});
		}
		else
		{
			Managers.Guild.AcceptInvite(model.GuildID, (AcceptGuildInviteResponse r)=>
			{
				if(r.Response.Result)
					{ Hide(); }
			});
		}
	}

	private void OnGuildInfo(GetGuildInfoResponse response)
	{
		Loading.SetActive(false);

		if(response.Response.Result)
		{
			ServiceGuildData data = response.Guild;
			model = data;
			// The Join button is shown unless the player already belongs to this guild.
			JoinButton.gameObject.SetActive(Managers.Guild.PlayerHasGuild ? Managers.Guild.Guild.GuildID != model.GuildID : true);

			GuildInfo.init(model);
			GuildInfo.gameObject.SetActive(true);

			GuildInfo.setOnJoinAction( (x)=>
			{
				OnJoin();
			});

			// A guild with no members shows a localized message and passes a callback that hides
			// this popup.
			if(data.Members != null && data.Members.Count > 0)
			{
				foreach( ServiceGuildMemberData member in data.Members)
				{
					GuildMemberEntry entry = Instantiate(GuildMemberEntryPrefab).GetComponent<GuildMemberEntry>();
					entry.init(member, false);
					MemberListContainer.AddLayout(entry.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
				}

				MemberListScroller.ContentLength = MemberListContainer.GetInnerSize().y;
				MemberListScroller.gameObject.SetActive(true);
			}
			else{
				Managers.Popup.Message(LanviMex.Utils.LocalizationUtil.getLocalizedString("Messages/No Guild Message", string.Empty),  (Popup a) =>
				{
					Hide();
				}, null, 4.0f);
			}
		}
		else
		{
			// On a failed request, the service's result message is shown with a callback that
			// hides this popup.
			Managers.Popup.Message(response.Response.ResultMessage, null, (Popup a) =>
				{
					Hide();
				}, 4.0f);
		}
	}
}
