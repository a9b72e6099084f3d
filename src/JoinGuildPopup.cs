/*
 * Lets a player without a guild browse or search guilds, handle pending invites, view guild perks
 * and open guild creation. Awake fills the perk list once. Init resets the guild tab, and
 * OnAfterShow requests recruiting guilds once per Init. Search and clear requests rebuild the same
 * list through displayGuilds, which keeps the create button and replaces every other row. Joining
 * a guild or accepting an invite hides the popup and runs the optional join callback, as does
 * showing the popup to a player who already has a guild.
 */
using System;
using System.Linq;
using LanviMex.Utils;
using TMPro;
using UnityEngine;

public class JoinGuildPopup : Popup
{

    #region Inspector Fields

    /// <summary>
    /// Tab index 0 shows GuildsPanel and index 1 shows PerksPanel; other indexes change nothing.
    /// </summary>
    public tk2dUIToggleButtonGroup Tabs;
    public GameObject GuildsPanel;
    public GameObject PerksPanel;

    // guild rows fields
    public tk2dUIScrollableArea GuildListScroller;
    public tk2dUILayoutContainerSizer GuildListContainer;

    /// <summary>
    /// Every text in this array shows the same guild creation cost.
    /// </summary>
    public TextMeshPro[] CostTexts;
    public tk2dUITextInput SearchInput;
    public tk2dUIItem ClearButton;
    public GameObject CreateButton;

    // guild perks fields
    public tk2dUIScrollableArea PerkListScroller;
    public tk2dUILayoutContainerSizer PerkListContainer;

    public GameObject GuildInvitePrefab;
    public GameObject GuildEntryPrefab;
    public GameObject GuildPerkEntryPrefab;
    public GameObject GuildDetailsPopupPrefab;
    public GameObject CreateGuildPopupPrefab;
    public GameObject Loading;
    public TextMeshPro NoMatchText;

    #endregion

    /// <summary>
    /// Optional; run after joining, accepting an invite or finding the player already in a guild.
    /// </summary>
    private Action _OnJoinAction;
    /// <summary>
    /// Reset by Init so each use of the popup fetches the list once.
    /// </summary>
    private bool recruitingGuildsLoaded;

    public void Awake()
    {
        // guild perks init
        var perkEntryCount = Managers.Guild.GuildBonus.Count;

        for (var i = 0; i < perkEntryCount; i++)
        {
            // Rows already present in the container are reused by index, and only missing rows are
            // instantiated and added. With 3 bonuses and 2 existing rows, rows 0 and 1 are
            // re-initialized and one new row is added.
            var reused = i < PerkListContainer.ItemCount;
            var perkEntry = reused ? PerkListContainer.layoutItems[i].gameObj : (Instantiate(GuildPerkEntryPrefab) as GameObject);
            perkEntry.SetActive(true);
            var entry = perkEntry.GetComponent<GuildPerkEntry>();
            entry.init(Managers.Guild.GuildBonus[i]);
            if (!reused)
            {
                PerkListContainer.AddLayout(entry.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
            }
        }

        // Scroll length is the container's inner height once all perk rows are in place.
        PerkListScroller.ContentLength = PerkListContainer.GetInnerSize().y;
    }

    public override void OnShow()
    {
        base.OnShow();
        // A player who already has a guild never sees this popup: it is deactivated, hidden and
        // the join callback runs.
        if (Managers.Guild.PlayerHasGuild)
        {
            this.gameObject.SetActive(false);
            this.Hide();
            if (this._OnJoinAction != null)
            {
                this._OnJoinAction();
            }
        }
    }

    public override void OnAfterShow()
    {
        base.OnAfterShow();
        // The flag is set as soon as the request starts, so a second show before the reply does
        // not start another request; later shows only turn touch back on.
        if (!recruitingGuildsLoaded)
        {
            this.loadRecruitingGuilds();
            recruitingGuildsLoaded = true;
        }
        else
        {
            IsTouchEnabled = true;
        }
    }

    public JoinGuildPopup Init()
    {
        // call parent class implementation of Init()
        base.Init();
        // Every cost text gets the current creation cost each time the popup is initialized.
        foreach (var text in CostTexts)
        {
            text.text = Managers.Guild.CreateGuildCost.ToString();
        }

        // The list stays hidden behind the loading indicator until displayGuilds runs.
        GuildListScroller.gameObject.SetActive(false);
        Loading.SetActive(true);
        NoMatchText.gameObject.SetActive(false);
        ClearButton.gameObject.SetActive(false);
        SearchInput.Text = string.Empty;
        GuildListScroller.Value = 0f;
        recruitingGuildsLoaded = false;
        return this;
    }

    public void OnTabChange()
    {
        // panel visibility
        switch (Tabs.SelectedIndex)
        {
            case 0:
                GuildsPanel.SetActive(true);
                PerksPanel.SetActive(false);
                break;
            case 1:
                PerksPanel.SetActive(true);
                GuildsPanel.SetActive(false);
                break;
        }
    }

    public void setOnJoinAction(Action callback)
    {
        this._OnJoinAction = callback;
    }

    public void ShowCreateGuildPopup()
    {
        // Below the required level, the localized message is filled through String.Format with the
        // required level and no popup opens.
        if (Managers.Player.Level < Managers.Guild.CreateGuildLevelReq)
        {
            string createLevelReqMessage = LocalizationUtil.getLocalizedString("Messages/Guild Level Req Message");
            createLevelReqMessage = String.Format(createLevelReqMessage, Managers.Guild.CreateGuildLevelReq.ToString());
            Managers.Popup.Message(createLevelReqMessage);
            return;
        }

        var popup = Managers.Popup.Load<CreateGuildPopup>(CreateGuildPopupPrefab).Init();
        popup.Show();
    }

    void OnSearchClick()
    {
        // Trimmed text that is not empty searches; blank or whitespace-only input falls back to
        // the recruiting list and hides the clear button.
        var search = SearchInput.Text.Trim();
        if (search.Length > 0)
        {
            ClearButton.gameObject.SetActive(true);
            this.searchGuilds(search);
        }
        else
        {
            ClearButton.gameObject.SetActive(false);
            this.loadRecruitingGuilds();
        }
    }

    void OnClearClick()
    {
        SearchInput.Text = string.Empty;
        ClearButton.gameObject.SetActive(false);
        this.loadRecruitingGuilds();
    }

    private void ShowGuildDetailsPopup(int guildID)
    {
        var popup = Managers.Popup.Load<GuildDetailsPopup>(GuildDetailsPopupPrefab).Init(guildID);
        popup.Show();
    }

    private void JoinGuild(ServiceGuildData guildData)
    {
        // Touch is off during the request and comes back in the callback; only success hides the
        // popup and runs the join callback.
        this.IsTouchEnabled = false;
        Managers.Guild.JoinGuild(guildData.GuildID, delegate(JoinGuildResponse response)
        {
            this.IsTouchEnabled = true;

            if (response.Response.Result)
            {
                this.Hide();
                if (this._OnJoinAction != null)
                {
                    this._OnJoinAction();
                }
            }
        });
    }

    private void AcceptInvite(GuildInvite invite)
    {
        this.IsTouchEnabled = false;
        Managers.Guild.AcceptInvite(invite.model.GuildID, delegate(AcceptGuildInviteResponse response)
        {
            this.IsTouchEnabled = true;

            if (response.Response.Result)
            {
                this.Hide();
                if (this._OnJoinAction != null)
                {
                    this._OnJoinAction();
                }
            }
        });
    }

    /// <summary>
    /// The row is hidden and the layout refreshed before the request is sent, so it disappears at
    /// once; the response is ignored.
    /// </summary>
    private void RejectInvite(GuildInvite invite)
    {
        invite.gameObject.SetActive(false);

        GuildListContainer.Refresh();
        GuildListScroller.ContentLength = GuildListContainer.GetInnerSize().y;
        Managers.Guild.RejectInvite(invite.model.GuildID, delegate(RejectGuildInviteResponse response)
        {
            return;
        });
    }

    private void loadRecruitingGuilds()
    {
        // Touch is off, and the list is hidden behind the loading indicator, until the reply
        // arrives.
        this.IsTouchEnabled = false;
        GuildListScroller.gameObject.SetActive(false);
        Loading.SetActive(true);
        NoMatchText.gameObject.SetActive(false);
        Managers.Guild.GetRecruitingGuilds(delegate(GetGuildsResponse response)
        {
            // Only a successful reply rebuilds the list, passing the invites and showing the
            // create button; touch is turned back on either way.
            if (response.Response.Result)
            {
                this.displayGuilds(response.Guilds, Managers.Guild.Invites, true);
            }

            this.IsTouchEnabled = true;
        });
    }

    private void searchGuilds(string search)
    {
        this.IsTouchEnabled = false;
        GuildListScroller.gameObject.SetActive(false);
        Loading.SetActive(true);
        NoMatchText.gameObject.SetActive(false);
        Managers.Guild.SearchGuilds(search, delegate(GetGuildsResponse response)
        {
            if (response.Response.Result)
            {
                // Search results are shown without invites, and the create button is hidden.
                this.displayGuilds(response.Guilds);
            }

            this.IsTouchEnabled = true;
        });
    }

    /// <summary>
    /// Rebuilds the guild list: the create button is kept but shown only when showCreate is true,
    /// and every other row is removed from the layout and destroyed.
    /// </summary>
    private void displayGuilds(System.Collections.Generic.List<ServiceGuildData> guilds, System.Collections.Generic.List<ServiceGuildInviteData> invites = null, bool showCreate = false)
    {
        // remove dynamic items
        var layoutItems = GuildListContainer.layoutItems.ToList();
        foreach (var child in layoutItems)
        {
            if (child.gameObj == CreateButton)
            {
                child.gameObj.SetActive(showCreate);
            }
            else
            {
                // Destroy any residual gameobjects from the container 
                GuildListContainer.RemoveLayout(child.layout);
                Destroy(child.gameObj);
            }
        }

        if (invites != null)
        {
            foreach (var invite in invites)
            {
                var guildInvite = (Instantiate(GuildInvitePrefab) as GameObject).GetComponent<GuildInvite>();
                guildInvite.init(invite);
                guildInvite.setOnDetailsAction(x => this.ShowGuildDetailsPopup(x.model.GuildID));
                guildInvite.setOnAcceptAction(this.AcceptInvite);
                guildInvite.setOnRejectAction(this.RejectInvite);
                // Each invite is inserted at index 0, ahead of the kept create button, so invites
                // appear above everything in reverse list order; invites [A, B] display as B, A.
                GuildListContainer.AddLayoutAtIndex(guildInvite.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem(), 0);
            }
        }

        foreach (var guild in guilds)
        {
            var guildEntry = (Instantiate(GuildEntryPrefab) as GameObject).GetComponent<GuildEntry>();
            guildEntry.ForceShowGuildType = false;
            guildEntry.init(guild);
            guildEntry.setOnDetailsAction(x => this.ShowGuildDetailsPopup(x.GuildID));
            guildEntry.setOnJoinAction(this.JoinGuild);
            // Guild rows are appended after the invites and the create button.
            GuildListContainer.AddLayout(guildEntry.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
        }

        GuildListScroller.ContentLength = GuildListContainer.GetInnerSize().y;
        Loading.SetActive(false);
        GuildListScroller.gameObject.SetActive(true);
        // The no-match text depends only on the guild count, so it can show even when invite rows
        // are present.
        NoMatchText.gameObject.SetActive(guilds.Count == 0);
    }
}
