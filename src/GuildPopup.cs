/*
 * Builds the guild screen from Managers.Guild data. Small row views fill their text, rank bars and
 * buttons in init, and pass their model, or themselves, back through callbacks that the owning
 * popup sets. GuildPopup lays out the badge grid once in Awake. Each MY_GUILD_UPDATED message and
 * each OnShow then runs OnGuildUpdate, which refills the header views, restarts coroutines that
 * fill the member, perk and activity lists one row per frame, and loads the settings tab. Member
 * actions go through confirmation and loading popups into Managers.Guild calls, with touch input
 * off until each reply arrives.
 */
using LanviMex.Utils;
using static DorvaDex.AbstractManagers;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Row view for one guild. init writes the name, counts, rank, message, recruitment label and badge
/// into whichever optional widgets are assigned, and decides whether a join button applies to the
/// local player. Only GuildNameText is used without a null check.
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

		// The displayed rank is TotalMemberRank divided by MaxMembers, the slot limit rather than
		// the current MemberCount; a total of 40 in a 20-slot guild gives rank 2. The bar still
		// receives the undivided total as its second argument.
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

		// The join button starts hidden, and only the open and invite-only cases below can switch
		// it back on, so closed guilds and any unmatched status never offer it.
		if (JoinButton != null)
        {
			JoinButton.SetActive(false);
        }

		switch (model.RecruitmentStatus)
        {
			// Open guilds offer joining only while the player belongs to no guild.
			case ServiceGuildData.RECRUITMENT_OPEN:
				if (GuildTypeText != null)
                {
					GuildTypeText.text = " <color=green>" + LocalizationUtil.LocalizeUI("Public") + "</color>";
                }
				if (JoinButton != null && Managers.Guild.Guild == null)
                {
					JoinButton.SetActive(true);
                }
				break;
			// Invite-only guilds offer joining only when the player has no guild and holds an
			// invite whose GuildID matches this guild; a null invite list leaves the button
			// hidden.
			case ServiceGuildData.RECRUITMENT_INVITE:
				if (GuildTypeText != null)
                {
					GuildTypeText.text = " <color=yellow>" + LocalizationUtil.LocalizeUI("Invite Only") + "</color>";
                }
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

		// The type panel follows whether the label has text. A status that matches no case leaves
		// the label as it was before this call, so the panel's visibility then comes from that
		// earlier text.
		if (GuildTypePanel != null && GuildTypeText != null)
		{
			GuildTypePanel.SetActive(GuildTypeText.text != string.Empty);
		}

		// The sprite name comes from the icon record that Managers.Guild maps this guild's Icon id
		// to.
		if (BadgeIcon != null)
		{
			BadgeIcon.SetSprite(Managers.Guild.GetIcon(guildData.Icon).Name);
		}
	}

	/// <summary>
	/// Kept from init so the details and join callbacks can hand the same data back to whoever
	/// registered them.
	/// </summary>
	private ServiceGuildData model;
	private System.Action<ServiceGuildData> _OnDetailsAction;
	private System.Action<ServiceGuildData> _OnJoinAction;

	public void setOnDetailsAction(System.Action<ServiceGuildData> callback)
	{
		_OnDetailsAction = callback;
	}

	/// <summary>
	/// Intended as the row's details handler. It does nothing until setOnDetailsAction has supplied
	/// a callback, and it passes the model from the most recent init.
	/// </summary>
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

	/// <summary>
	/// Reports the model from the last init to the join callback, if one is set; the visibility
	/// rules in init are the only gate on this action.
	/// </summary>
	public void OnJoin()
	{
		if (_OnJoinAction != null)
		{
			_OnJoinAction(model);
		}
	}
}

/// <summary>
/// Row view for a pending guild invitation. Unlike GuildEntry, its callbacks receive the component
/// itself, so a handler can reach both the row and its model.
/// </summary>
public class GuildInvite : MonoBehaviour
{
	public TextMeshPro GuildNameText;
	public TextMeshPro MembersText;
	public PVPTierBar RankPanel;
	public TextMeshPro InviteText;
	public tk2dSprite BadgeIcon;

	/// <summary>
	/// Publicly readable so handlers given this component can reach the invite data; only init sets
	/// it.
	/// </summary>
	public ServiceGuildInviteData model { get; private set; }
	private System.Action<GuildInvite> _OnDetailsAction;
	private System.Action<GuildInvite> _OnAcceptAction;
	private System.Action<GuildInvite> _OnRejectAction;

	public void init(ServiceGuildInviteData inviteData)
	{
		model = inviteData;

		GuildNameText.text = model.GuildName;
		MembersText.text = $"{LocalizationUtil.LocalizeUI("Members:")} {model.MemberCount}/{model.MaxMembers}";

		// Same rank formula as GuildEntry: the total member rank divided by the slot limit.
		int rank = Mathf.RoundToInt(model.TotalMemberRank / model.MaxMembers);

		if (RankPanel != null)
		{
			RankPanel.initialize(Managers.Arena.GetRankData(rank), model.TotalMemberRank);
		}

		// The {x} token in the message is replaced with the inviter's name, so the fallback "{x}
		// invited you." becomes the name followed by " invited you.".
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

	/// <summary>
	/// Accept and reject, like details, forward this row only when a callback has been set;
	/// otherwise the tap is ignored.
	/// </summary>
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
/// Row view for one guild member. It shows the portrait, level, rank, time since the member was
/// last seen and role, and decides which challenge and admin buttons the local player may use on
/// this member.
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
		// This bar is driven by the member's own PVPRank, not by a guild average.
		RankPanel.initialize(Managers.Arena.GetRankData(model.PVPRank), model.PVPRank);
		var card = Managers.Card.GetCardByID( model.CommanderID );
		// The portrait is set only when the commander card is found; otherwise the sprite keeps
		// what it showed before, which matters because GuildPopup reuses rows.
		if ( (card != null) )
		{
			ScreenUtil.SetSprite(this.Portrait, card.LeaderPictureHUD, card.BundleID, "LeadersBosses");
		}
		LevelText.text = model.Level.ToString();
		// Elapsed seconds since LastUpdateTime. The branches below run from the longest span to
		// the shortest, and the first match wins.
		TimeSpan t = TimeSpan.FromSeconds(GameTime.seconds - model.LastUpdateTime);
		// Examples: 3 days 5 hours prints "3 days" in red, 1 day 4 hours prints "1 day", 90
		// minutes has Hours 1 and prints "1 hour" in yellow, and 1 minute 30 seconds has Minutes 1
		// and falls through to "Online". Anything over 99 days prints "Absent".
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
			// Hours and Minutes are the parts left over after whole days and hours, not totals.
			// The Days check above has already caught anything of a day or more.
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

		// Any role other than leader or officer is labelled as a plain member.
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

		// Challenge is offered only for members with a positive UserID who are not the local
		// player.
		ChallengeButton.gameObject.SetActive(model.UserID > 0 && !(Managers.Player.UserID == model.UserID));

		// adminMode switches the panel on as a default, and each role below then overwrites it.
		// The final visibility therefore depends on both the member's role and the player's own
		// rank.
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
					// Officers get promote and demote but no kick. GuildPopup turns a leader's
					// promote on an officer into a leadership transfer.
					PromoteButton.gameObject.SetActive(true);
					DemoteButton.gameObject.SetActive(true);
					KickButton.gameObject.SetActive(false);
					break;
				default:
					//If I'm an officer or a leader, I can edit members
					AdminPanel.SetActive(Managers.Guild.PlayerIsOfficer || Managers.Guild.PlayerIsLeader);
					// Plain members get promote and kick but not demote. GuildPopup's demote
					// handler kicks a non-officer instead of demoting them.
					PromoteButton.gameObject.SetActive(true);
					DemoteButton.gameObject.SetActive(false);
					KickButton.gameObject.SetActive(true);
					break;
			}
		}
	}

	/// <summary>
	/// Set by init and passed unchanged to every callback and to the profile popup.
	/// </summary>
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

	/// <summary>
	/// Opens the profile popup for this member's UserID directly, with no callback from the owner.
	/// </summary>
	public void OnPortraitClick()
	{
		Managers.Popup.Load<PlayerProfilePopup>(null).Init(model.UserID).Show();
	}
}

/// <summary>
/// Row view for one guild bonus tier. It shows the coin bonus the tier grants, the active-member
/// count it needs, and how far the player's guild is toward that count.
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

		// GoldBonus is a fraction: 0.15 becomes 15, and the fallback wording then reads "Earn 15%
		// More Coins".
		int currencyBonusPercent = Mathf.RoundToInt(bonusData.GoldBonus * 100);
		string currencyBonusText = LocalizationUtil.getLocalizedString("Messages/Guild Earn Coins Perk", "Earn {x}% More Coins");
		currencyBonusText = currencyBonusText.Replace("{x}", currencyBonusPercent.ToString());
		DescriptionText.text = currencyBonusText;

		currencyBonusText = LocalizationUtil.getLocalizedString("Messages/Guild Perk Member Requirment", "Have {x} or more active members");
		currencyBonusText = currencyBonusText.Replace("{x}", bonusData.ActiveMembers.ToString());
		RequirementsText.text = currencyBonusText;

		// The bar's maximum is the requirement itself, so a guild with 8 active members against a
		// requirement of 10 shows 8 of 10.
		PerkProgress.MaxValue = bonusData.ActiveMembers;

		// Without a guild there is nothing to measure, so the bar is emptied and its count text
		// hidden.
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

/// <summary>
/// Tab indices are 0 overview, 1 perks, 2 activity and 3 settings, as OnTabChange maps them. The
/// settings tab object is shown only to the leader.
/// </summary>
public class GuildPopup : Popup
{
    public tk2dUIToggleButtonGroup Tabs;

    public GameObject OverviewPanel;

    public GuildEntry GuildInfo;

    public tk2dUIItem InviteButton;

    public GuildChatButton ChatButton;

    public tk2dUIItem LeaveButton;

    public tk2dUIItem GuildWarButton;

    public tk2dUIScrollableArea MemberListScroller;

    public tk2dUILayoutContainerSizer MemberListContainer;

    public GameObject PerksPanel;

    public GuildEntry PerksGuildInfo;

    public tk2dUILayoutContainerSizer PerkListContainer;

    public tk2dUIScrollableArea PerkListScroller;

    public GameObject ActivityPanel;

    public tk2dUILayoutContainerSizer ActivityListContainer;

    public tk2dUIScrollableArea ActivityListScroller;

    public GameObject SettingsTab;

    public GameObject SettingsPanel;

    public tk2dUITextInput GuildNameInputField;

    public TextMeshPro GuildNameText;

    public tk2dUITextInput GreetingInputField;

    public tk2dUIToggleButtonGroup GuildType;

    public PVPTierBar MinRankPanel;

    public tk2dUIItem MinRankLeftButton;

    public tk2dUIItem MinRankRightButton;

    public tk2dSprite SelectedBadge;

    /// <summary>
    /// Template cloned once per guild icon in Awake. It must contain On/Badge and Off/Badge
    /// sprites, which Awake and OnBadgeSelect look up by name.
    /// </summary>
    public GameObject BadgePrefab;

    public tk2dUIToggleButtonGroup BadgeToggleGroup;

    public tk2dUIScrollableArea BadgeScrollArea;

    public GameObject LoadWheel;

    /// <summary>
    /// Prefabs cloned by the populate coroutines when a list needs more rows than it already has.
    /// Each must carry a tk2dUILayout and the matching row component.
    /// </summary>
    public GameObject GuildPerkEntryPrefab;

    public GameObject GuildMemberEntryPrefab;

    public GameObject GuildActivityEntryPrefab;

    public GameObject InviteToGuildPopupPrefab;

    public GameObject CallToActionPopupPrefab;

    /// <summary>
    /// Minimum member rank being edited on the settings tab. The arrow buttons keep it between 0
    /// and RankData.Count, and SaveSettings sends it.
    /// </summary>
    private int minRank;

    public GuildPopup()
    {
    }

    /// <summary>
    /// Runs once per instance, so the badge grid reflects GuildIcons as it is at that moment. Array
    /// index i matches GuildIcons index i, which lets BadgeToggleGroup.SelectedIndex be used
    /// directly as a GuildIcons index later.
    /// </summary>
    private void Awake()
    {
        tk2dUIToggleButton[] array = new tk2dUIToggleButton[Managers.Guild.GuildIcons.Count];
        for (int i = 0; i < array.Length; i++)
        {
            ServiceGuildIconData item = Managers.Guild.GuildIcons[i];
            tk2dUIToggleButton component = UnityEngine.Object.Instantiate<GameObject>(this.BadgePrefab).GetComponent<tk2dUIToggleButton>();
            component.gameObject.SetActive(true);
            array[i] = component;
            component.transform.SetParent(this.BadgeScrollArea.contentContainer.transform, true);
            // Badges sit seven to a row, 0.9 apart. Badge 9 lands in column 2, row 1, at x = -2.7
            // + 1.8 = -0.9 and y = -0.6 - 0.9 = -1.5.
            component.transform.localPosition = new Vector3(-2.7f + 0.9f * (i % 7), -0.6f - i / 7 * 0.9f, 0f);
            component.transform.Find("On").Find("Badge").GetComponent<tk2dSprite>().SetSprite(item.Name);
            component.transform.Find("Off").Find("Badge").GetComponent<tk2dSprite>().SetSprite(item.Name);
        }
        // array.Length / 7 is integer division, so the length grows per full row of seven: 20
        // icons give 1.2 + 2 * 0.9 = 3.0.
        this.BadgeScrollArea.ContentLength = 1.2f + array.Length / 7 * 0.9f;
        this.BadgeToggleGroup.AddNewToggleButtons(array);
        this.ChatButton.SetOnAction(new Action(this.ShowGuildChatPopup));
        // Subscribed for the object's lifetime and removed in OnDestroy, so a popup kept hidden
        // still reacts when the guild changes.
        Messenger.AddListener("MY_GUILD_UPDATED", new Callback(this.OnGuildUpdate));
    }

    /// <summary>
    /// Resets the popup to the overview tab with the loading wheel on and every panel hidden, then
    /// asks Managers.Guild to refresh. The panels reappear only when OnGuildUpdate runs with a
    /// guild.
    /// </summary>
    public GuildPopup Init()
    {
        base.Init();
        this.Tabs.SelectedIndex = 0;
        this.LoadWheel.SetActive(true);
        this.HideAllPanels();
        this.IsTouchEnabled = false;
        // When a guild war is active, the war button takes room in the header. The info panel is
        // then narrowed, and its rank panel and description are moved and shrunk; each ternary
        // picks the layout for with-war or without-war.
        this.GuildWarButton.gameObject.SetActive(Managers.GuildWar.GuildWarActive);
        tk2dSlicedSprite component = this.GuildInfo.transform.FindChild("Panel").GetComponent<tk2dSlicedSprite>();
        component.dimensions = new Vector2((!Managers.GuildWar.GuildWarActive ? 920 : 780), component.dimensions.y);
        Transform transforms = component.transform.FindChild("RankPanel");
        transforms.localPosition = new Vector3((!Managers.GuildWar.GuildWarActive ? 8f : 6.6f), transforms.localPosition.y, transforms.localPosition.z);
        TextMeshPro textMeshPro = component.transform.FindChild("DescriptionText").GetComponent<TextMeshPro>();
        textMeshPro.textContainer.size = new Vector2((!Managers.GuildWar.GuildWarActive ? 8.85f : 7.45f), textMeshPro.textContainer.size.y);
        Managers.Guild.UpdateGuild(null);
        return this;
    }

    /// <summary>
    /// Refills from the current guild on every show, including the reshow after the invite popup
    /// closes.
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();
        this.OnGuildUpdate();
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener("MY_GUILD_UPDATED", new Callback(this.OnGuildUpdate));
    }

    /// <summary>
    /// Handler for MY_GUILD_UPDATED and OnShow. A null guild means the player no longer belongs to
    /// one: the kicked message appears only if the popup was on screen, and the popup hides either
    /// way.
    /// </summary>
    public void OnGuildUpdate()
    {
        if (Managers.Guild.Guild == null)
        {
            if (base.IsVisible)
            {
                Managers.Popup.Message(LocalizationUtil.LocalizeMessage("You are no longer a member of this guild.", "Kicked from guild"), null, null, 4f, 0f);
            }
            base.Hide();
            return;
        }
        this.LoadWheel.SetActive(false);
        // Re-applies the current tab, since Init hid every panel.
        this.OnTabChange();
        this.SettingsTab.SetActive(Managers.Guild.PlayerIsLeader);
        this.GuildInfo.init(Managers.Guild.Guild);
        this.PerksGuildInfo.init(Managers.Guild.Guild);
        // Stops earlier populate runs before starting new ones, so a run still working through
        // rows cannot interleave with the new one on the same reused rows.
        Managers.Popup.StopAllPopupCoroutines();
        Managers.Popup.StartPopupCoroutine(this.PopulateMembers());
        Managers.Popup.StartPopupCoroutine(this.PopulatePerks());
        Managers.Popup.StartPopupCoroutine(this.PopulateFeed());
        // Invitations are offered to leaders and officers, except when RecruitmentStatus is 2.
        this.InviteButton.gameObject.SetActive((Managers.Guild.PlayerIsLeader || Managers.Guild.PlayerIsOfficer) && Managers.Guild.Guild.RecruitmentStatus != 2);
        this.GuildNameText.text = Managers.Guild.Guild.Name;
        // Statuses 0, 1 and 2 select the matching GuildType button. Any other value leaves the
        // previous selection, which SaveSettings would then send back.
        switch (Managers.Guild.Guild.RecruitmentStatus)
        {
            case 0:
                {
                    this.GuildType.SelectedIndex = 0;
                    break;
                }
            case 1:
                {
                    this.GuildType.SelectedIndex = 1;
                    break;
                }
            case 2:
                {
                    this.GuildType.SelectedIndex = 2;
                    break;
                }
        }
        this.GreetingInputField.Text = Managers.Guild.Guild.Message;
        // Selects the badge whose IconId equals the guild's icon, relying on the toggle order from
        // Awake matching GuildIcons. OnBadgeSelect then copies that badge into the preview.
        this.BadgeToggleGroup.SelectedIndex = Managers.Guild.GuildIcons.FindIndex((ServiceGuildIconData x) => x.IconId == Managers.Guild.Guild.Icon);
        this.OnBadgeSelect();
        this.minRank = Managers.Guild.Guild.MinMemberRank;
        this.UpdateMinRankDisplay();
        // Each refresh returns all three lists to the top.
        this.MemberListScroller.Value = 0f;
        this.PerkListScroller.Value = 0f;
        this.ActivityListScroller.Value = 0f;
    }

    /// <summary>
    /// Hides every existing row first, then reuses rows by index and instantiates new ones only
    /// past ItemCount, so rows beyond the new member count stay hidden rather than destroyed. One
    /// row is filled per frame, and the scroll length is set after the last one.
    /// </summary>
    private IEnumerator PopulateMembers()
    {
        foreach (Transform child in this.MemberListContainer.transform)
        {
            child.gameObject.SetActive(false);
        }
        for (int i = 0; i < Managers.Guild.Guild.Members.Count; i++)
        {
            GameObject gameObject = null;
            if (i < this.MemberListContainer.ItemCount)
            {
                gameObject = this.MemberListContainer.layoutItems[i].gameObj;
            }
            else
            {
                gameObject = UnityEngine.Object.Instantiate<GameObject>(this.GuildMemberEntryPrefab);
                this.MemberListContainer.AddLayout(gameObject.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
            }
            gameObject.SetActive(true);
            GuildMemberEntry component = gameObject.GetComponent<GuildMemberEntry>();
            // Rows are always built in admin mode; GuildMemberEntry itself narrows which buttons
            // show, based on the member's role and the player's.
            component.init(Managers.Guild.Guild.Members[i], true);
            // When the leader promotes an officer, leadership is handed over after a confirmation;
            // any other promote goes straight to the server.
            component.setOnPromoteAction((ServiceGuildMemberData memberData) => {
                if (Managers.Guild.PlayerIsLeader && Managers.Guild.IsOfficer(memberData))
                {
                    this.TransferLeadership(memberData);
                    return;
                }
                this.PromoteMember(memberData);
            });
            // The demote action on a plain member means kick, which asks for confirmation;
            // officers are demoted without one.
            component.setOnDemoteAction((ServiceGuildMemberData memberData) => {
                if (!memberData.IsOfficer)
                {
                    this.KickMember(memberData);
                    return;
                }
                this.DemoteMember(memberData);
            });
            component.setOnChallengeAction(new Action<ServiceGuildMemberData>(this.ChallengePlayer));
            yield return null;
        }
        // Reached only if the run is not stopped first, so a cancelled run leaves the previous
        // scroll length in place.
        this.MemberListScroller.ContentLength = this.MemberListContainer.GetInnerSize().y;
    }

    /// <summary>
    /// Uses the same reuse-by-index scheme as PopulateMembers, over Managers.Guild.GuildBonus.
    /// </summary>
    private IEnumerator PopulatePerks()
    {
        foreach (Transform child in this.PerkListContainer.transform)
        {
            child.gameObject.SetActive(false);
        }
        for (int i = 0; i < Managers.Guild.GuildBonus.Count; i++)
        {
            GameObject gameObject = null;
            if (i < this.PerkListContainer.ItemCount)
            {
                gameObject = this.PerkListContainer.layoutItems[i].gameObj;
            }
            else
            {
                gameObject = UnityEngine.Object.Instantiate<GameObject>(this.GuildPerkEntryPrefab);
                this.PerkListContainer.AddLayout(gameObject.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
            }
            gameObject.SetActive(true);
            GuildPerkEntry component = gameObject.GetComponent<GuildPerkEntry>();
            component.init(Managers.Guild.GuildBonus[i]);
            yield return null;
        }
        this.PerkListScroller.ContentLength = this.PerkListContainer.GetInnerSize().y;
    }

    private IEnumerator PopulateFeed()
    {
        foreach (Transform child in this.ActivityListContainer.transform)
        {
            child.gameObject.SetActive(false);
        }
        List<ServiceGuildActivityData> feed = null;
        // Waits for the feed request, run on the popup manager. feed stays null unless the reply
        // reports success.
        yield return Managers.Popup.StartCoroutine(Managers.Guild.GetGuildFeed(delegate(GetGuildFeedResponse response)
        {
            if (response.Response.Result)
            {
                feed = response.Feed;
            }
        }));
        // On failure the activity list stays hidden, and Managers.Initialization.UpdateGame is
        // called instead of filling rows.
        if (feed == null)
        {
            Managers.Initialization.UpdateGame();
            yield break;
        }
        // Reverses the received list in place before display, so its last entry is shown first.
        feed.Reverse();
        for (int i = 0; i < feed.Count; i++)
        {
            GameObject gameObject = null;
            if (i < this.ActivityListContainer.ItemCount)
            {
                gameObject = this.ActivityListContainer.layoutItems[i].gameObj;
            }
            else
            {
                gameObject = UnityEngine.Object.Instantiate<GameObject>(this.GuildActivityEntryPrefab);
                this.ActivityListContainer.AddLayout(gameObject.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
            }
            gameObject.SetActive(true);
            GuildActivityEntry component = gameObject.GetComponent<GuildActivityEntry>();
            component.init(feed[i]);
            yield return null;
        }
        this.ActivityListScroller.ContentLength = this.ActivityListContainer.GetInnerSize().y;
    }

    /// <summary>
    /// Two checks run before the confirmation. A leader may leave only as the last member
    /// (MemberCount 1), and nobody may leave during an active guild war unless
    /// ConfigData.AllowGuildLeaveDuringRumble is set.
    /// </summary>
    public void OnLeaveGuild()
    {
        if (Managers.Guild.PlayerIsLeader && Managers.Guild.Guild.MemberCount > 1)
        {
            string str = LocalizationUtil.getLocalizedString("Messages/Promote Leader Error Message", "You must promote another leader before leaving this guild.");
            Managers.Popup.Message(str, null, null, 4f, 0f);
            return;
        }
        if (Managers.GuildWar.GuildWarActive && !Managers.Player.ConfigData.AllowGuildLeaveDuringRumble)
        {
            string str1 = LocalizationUtil.LocalizeMessage("You cannot leave during a Guild Rumble.", "Guild Leave War Message");
            Managers.Popup.Message(str1, null, null, 4f, 0f);
            return;
        }
        string str2 = LocalizationUtil.getLocalizedString("Messages/Are You Sure?", string.Empty);
        string str3 = LocalizationUtil.getLocalizedString("Messages/Leave Guild Message", string.Empty);
        string str4 = LocalizationUtil.getLocalizedString("UI Text/Leave", string.Empty);
        CallToActionPopup callToActionPopup = Managers.Popup.Load<CallToActionPopup>(this.CallToActionPopupPrefab);
        callToActionPopup.Init(str2, str3, str4, null, null, false, true);
        // Runs only on confirm. Touch stays off until the reply, and the popup closes only on
        // success; a failed reply just re-enables touch.
        callToActionPopup.setOnAction((CallToActionPopup x) => {
            this.IsTouchEnabled = false;
            Managers.Guild.LeaveGuild(delegate(LeaveGuildResponse response)
            {
                this.IsTouchEnabled = true;
                if (response.Response.Result)
                {
                    this.Hide();
                }
            });
        });
        callToActionPopup.Show();
    }

    /// <summary>
    /// Swaps this popup for the invite popup and back. While the invite popup shows, this one is
    /// hidden with DontDestroyOnHide forced on so hiding does not destroy it. When the invite popup
    /// hides, the saved flag is restored and this popup is shown again.
    /// </summary>
    public void ShowInvitePopup()
    {
        bool dontDestroyOnHide = this.DontDestroyOnHide;
        InviteToGuildPopup inviteToGuildPopup = Managers.Popup.Load<InviteToGuildPopup>(this.InviteToGuildPopupPrefab).Init();
        inviteToGuildPopup.setOnShow((Popup a) => {
            this.DontDestroyOnHide = true;
            this.Hide();
        });
        inviteToGuildPopup.setOnHide((Popup a) => {
            this.DontDestroyOnHide = dontDestroyOnHide;
            this.Show();
        });
        // Sending an invite just closes the invite popup, and its hide callback then brings this
        // popup back.
        inviteToGuildPopup.setOnInviteAction((string playerIdString) => inviteToGuildPopup.Hide());
        inviteToGuildPopup.Show();
    }

    /// <summary>
    /// The clamp range includes RankData.Count itself, so with 10 rank entries minRank runs from 0
    /// to 10; decrementing at 0 stays at 0.
    /// </summary>
    public void DecrementMinRank()
    {
        this.minRank = Mathf.Clamp(this.minRank - 1, 0, Managers.Arena.RankData.Count);
        this.UpdateMinRankDisplay();
    }

    public void IncrementMinRank()
    {
        this.minRank = Mathf.Clamp(this.minRank + 1, 0, Managers.Arena.RankData.Count);
        this.UpdateMinRankDisplay();
    }

    /// <summary>
    /// A coroutine, so it runs only when started with StartCoroutine. Touch stays off for the whole
    /// request and comes back whatever the result; only success shows the confirmation message.
    /// </summary>
    public IEnumerator SaveSettings()
    {
        this.IsTouchEnabled = false;
        int recruitmentStatus = 0;
        // Selected type index 1 or 2 maps to the same status, and anything else, including 0, maps
        // to 0.
        if (this.GuildType.SelectedIndex == 1)
        {
            recruitmentStatus = 1;
        }
        else if (this.GuildType.SelectedIndex == 2)
        {
            recruitmentStatus = 2;
        }
        string str = this.GuildNameInputField.Text;
        string str1 = this.GreetingInputField.Text;
        // The badge toggle index is used as a GuildIcons index, relying on the order Awake built.
        int iconId = Managers.Guild.GuildIcons[this.BadgeToggleGroup.SelectedIndex].IconId;
        yield return base.StartCoroutine(Managers.Guild.SetGuildSettings(str, recruitmentStatus, this.minRank, str1, iconId, delegate(SetGuildSettingsResponse x)
        {
            if (x.Response.Result)
            {
                string str2 = LocalizationUtil.getLocalizedString("Messages/Guild Setting Update Message", "Guild setting updated!");
                Managers.Popup.Message(str2, null, null, 4f, 0f);
            }
        }));
        this.IsTouchEnabled = true;
    }

    /// <summary>
    /// Unknown tab indices fall back to the overview.
    /// </summary>
    public void OnTabChange()
    {
        if (this.Tabs.SelectedIndex == 0)
        {
            this.ShowOverview();
            return;
        }
        if (this.Tabs.SelectedIndex == 1)
        {
            this.ShowPerks();
            return;
        }
        if (this.Tabs.SelectedIndex == 2)
        {
            this.ShowActivity();
            return;
        }
        if (this.Tabs.SelectedIndex == 3)
        {
            this.ShowSettings();
            return;
        }
        this.ShowOverview();
    }

    private void ShowOverview()
    {
        this.HideAllPanels();
        this.OverviewPanel.SetActive(true);
    }

    private void ShowPerks()
    {
        this.HideAllPanels();
        this.PerksPanel.SetActive(true);
    }

    private void ShowActivity()
    {
        this.HideAllPanels();
        this.ActivityPanel.SetActive(true);
    }

    private void ShowSettings()
    {
        this.HideAllPanels();
        this.SettingsPanel.SetActive(true);
    }

    /// <summary>
    /// Each Show method calls this first, so exactly one of the four panels is visible afterwards.
    /// </summary>
    private void HideAllPanels()
    {
        this.OverviewPanel.SetActive(false);
        this.PerksPanel.SetActive(false);
        this.ActivityPanel.SetActive(false);
        this.SettingsPanel.SetActive(false);
    }

    /// <summary>
    /// Asks for confirmation, with the member's name put in for {x}, then calls AssignGuildLeader
    /// behind a loading popup. Touch is off until the reply and comes back whatever the outcome;
    /// success switches to the overview panel.
    /// </summary>
    private void TransferLeadership(ServiceGuildMemberData memberData)
    {
        string str = LocalizationUtil.getLocalizedString("Messages/Promote Leader", string.Empty);
        string str1 = LocalizationUtil.getLocalizedString("Messages/Promote Leader Message", string.Empty);
        str1 = str1.Replace("{x}", memberData.Name);
        string str2 = LocalizationUtil.getLocalizedString("UI Text/Promote", string.Empty);
        CallToActionPopup callToActionPopup = Managers.Popup.Load<CallToActionPopup>(this.CallToActionPopupPrefab);
        callToActionPopup.Init(str, str1, str2, null, null, false, true);
        callToActionPopup.setOnAction((CallToActionPopup x) => {
            this.IsTouchEnabled = false;
            LoadingPopup loadingPopup = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Processing...", null), null, null, true);
            Managers.Guild.AssignGuildLeader(memberData.UserID, delegate(AssignGuildLeaderResponse response)
            {
                loadingPopup.Hide();
                if (response.Response.Result)
                {
                    this.ShowOverview();
                }
                this.IsTouchEnabled = true;
            });
        });
        callToActionPopup.Show();
    }

    /// <summary>
    /// Unlike a transfer or a kick, promotion and demotion go straight to the server with no
    /// confirmation; the reply handling is the same.
    /// </summary>
    private void PromoteMember(ServiceGuildMemberData memberData)
    {
        this.IsTouchEnabled = false;
        LoadingPopup loadingPopup = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Processing...", null), null, null, true);
        Managers.Guild.PromoteMember(memberData.UserID, delegate(PromoteGuildMemberResponse response)
        {
            loadingPopup.Hide();
            if (response.Response.Result)
            {
                this.ShowOverview();
            }
            this.IsTouchEnabled = true;
        });
    }

    private void DemoteMember(ServiceGuildMemberData memberData)
    {
        this.IsTouchEnabled = false;
        LoadingPopup loadingPopup = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Processing...", null), null, null, true);
        Managers.Guild.DemoteMember(memberData.UserID, delegate(DemoteGuildMemberResponse response)
        {
            loadingPopup.Hide();
            if (response.Response.Result)
            {
                this.ShowOverview();
            }
            this.IsTouchEnabled = true;
        });
    }

    /// <summary>
    /// Asks for confirmation first, like a leadership transfer, then calls KickMember with the same
    /// loading-popup and touch handling.
    /// </summary>
    private void KickMember(ServiceGuildMemberData memberData)
    {
        string str = LocalizationUtil.getLocalizedString("Messages/Are You Sure?", string.Empty);
        string str1 = LocalizationUtil.getLocalizedString("Messages/Kick Guild Message", string.Empty);
        str1 = str1.Replace("{x}", memberData.Name);
        string str2 = LocalizationUtil.getLocalizedString("UI Text/Kick", string.Empty);
        CallToActionPopup callToActionPopup = Managers.Popup.Load<CallToActionPopup>(this.CallToActionPopupPrefab);
        callToActionPopup.Init(str, str1, str2, null, null, false, true);
        callToActionPopup.setOnAction((CallToActionPopup x) => {
            this.IsTouchEnabled = false;
            LoadingPopup loadingPopup = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Processing...", null), null, null, true);
            Managers.Guild.KickMember(memberData.UserID, delegate(KickGuildMemberResponse response)
            {
                loadingPopup.Hide();
                if (response.Response.Result)
                {
                    this.ShowOverview();
                }
                this.IsTouchEnabled = true;
            });
        });
        callToActionPopup.Show();
    }

    /// <summary>
    /// The arrows hide at the ends of the clamp range, so the player cannot step below 0 or above
    /// RankData.Count.
    /// </summary>
    private void UpdateMinRankDisplay()
    {
        this.MinRankLeftButton.gameObject.SetActive(this.minRank > 0);
        this.MinRankRightButton.gameObject.SetActive(this.minRank < Managers.Arena.RankData.Count);
        this.MinRankPanel.initialize(Managers.Arena.GetRankData(this.minRank), this.minRank);
    }

    /// <summary>
    /// Copies the sprite id from the selected toggle's On/Badge child into the preview. A toggle
    /// must be selected, because SelectedToggleButton is dereferenced without a check.
    /// </summary>
    public void OnBadgeSelect()
    {
        this.SelectedBadge.SetSprite(this.BadgeToggleGroup.SelectedToggleButton.transform.Find("On").Find("Badge").GetComponent<tk2dSprite>().spriteId);
    }

    /// <summary>
    /// From the home screen, the move is left to whatever handles GO_TO_GUILD_WAR, without checking
    /// CurrentGuildWar here. From other screens, a missing war shows a message; otherwise the
    /// screen manager navigates directly. Popup coroutines are stopped on both leaving paths.
    /// </summary>
    public void GoToGuildWar()
    {
        if (Managers.Screen.CurrentScreen == TScreen.Home)
        {
            Managers.Popup.StopAllPopupCoroutines();
            Messenger.Broadcast("GO_TO_GUILD_WAR");
            return;
        }
        if (Managers.GuildWar.CurrentGuildWar == null)
        {
            Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Check back later for a new Rumble event!", "No Rumble Event Message"), null, null, 4f, 0f);
            return;
        }
        Managers.Popup.StopAllPopupCoroutines();
        Managers.Screen.NavigateTo(TScreen.GuildWar);
    }

    /// <summary>
    /// Does nothing when the Kongregate API is absent or not ready; otherwise it opens the guild
    /// chat window the API provides.
    /// </summary>
    public void ShowGuildChatPopup()
    {
        KongregateAPI instance = KongregateAPI.GetAPI();
        if (instance == null || !instance.IsReady())
        {
            return;
        }
        instance.Mobile.OpenKongregateWindow("guild_chat");
    }

    /// <summary>
    /// Touch is re-enabled only when the battle fails to start. On success the screen changes to
    /// combat, and this popup stays non-interactive.
    /// </summary>
    private void ChallengePlayer(ServiceGuildMemberData memberData)
    {
        this.IsTouchEnabled = false;
        LoadingPopup loadingPopup = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading...", null), null, null, true);
        Managers.Arena.StartGuildBattle(memberData.UserID, delegate(StartArenaBattleResponse x)
        {
            loadingPopup.Hide();
            if (!x.Response.Result)
            {
                this.IsTouchEnabled = true;
                return;
            }
            Managers.Screen.NavigateTo(TScreen.Combat);
        });
    }
}
