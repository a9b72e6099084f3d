/*
 * Shows the guild war current-match ranking list for the player's guild or the opposing guild, in
 * a panel that slides in from that guild's side. Init stores the side, event and source tab, and
 * mirrors anchor, panel, inner panel, badge, name margins and sprites by forOpponent. OnShow hides
 * the source tab, picks the badge from the current match, clears the texts and list, and shows
 * loading. OnAfterShow fetches the rankings and builds one entry per nonzero-rank row; OnHide
 * brings the source tab back.
 */
using UnityEngine;
using TMPro;
using LanviMex.Utils;

public class GuildWarMatchRankingsPopup : Popup
{
    // Public
    public tk2dCameraAnchor CameraAnchor;
    public tk2dSlicedSprite Panel;
    public tk2dSlicedSprite InnerPanel;

    public tk2dSprite BadgeIcon;
    public GameObject BadgeIconFrame;
    public TextMeshPro GuildNameText;
    public TextMeshPro MessageText;

    public tk2dUIScrollableArea MemberListScroller;
    public tk2dUILayoutContainerSizer MemberListContainer;

    public GameObject Loading;
    public GameObject NoEntriesMessage;

    public GameObject GuildMemberEntryPrefab;

    //private
    private bool forOpponent;
    /// <summary>
    /// Deactivated in OnShow and re-activated in OnHide, so Init must supply it first.
    /// </summary>
    private GameObject tab;
    ServiceEventData _event;

    public GuildWarMatchRankingsPopup Init(ServiceEventData eventData, bool opponent, GameObject sourceTab)
    {
        base.Init();
        forOpponent = opponent;
        tab = sourceTab;
        _event = eventData;

        // Properties
        PopAnimation = TPopAnimation.Custom;
        ShowSound = "UI/lanvimex_swipe";
        HideSound = "UI/lanvimex_swipe";

        CameraAnchor.AnchorCamera = Managers.Popup.V2Camera;
        // Example: the opponent side uses a MiddleRight anchor, panel x 2.85, inner panel x -0.5
        // and badge x 1.9; the player side uses the negated values.
        CameraAnchor.AnchorPoint = forOpponent ? tk2dBaseSprite.Anchor.MiddleRight : tk2dBaseSprite.Anchor.MiddleLeft;

        Panel.transform.localPosition = new Vector3(forOpponent ? 2.85f : -2.85f, Panel.transform.localPosition.y, Panel.transform.localPosition.z);

        InnerPanel.transform.localPosition = new Vector3(forOpponent ? -0.5f : 0.5f, InnerPanel.transform.localPosition.y, InnerPanel.transform.localPosition.z);

        BadgeIcon.transform.localPosition = new Vector3(forOpponent ? 1.9f : -1.9f, BadgeIcon.transform.localPosition.y, BadgeIcon.transform.localPosition.z);
        // The frame takes the badge's y and z so the two stay lined up.
        BadgeIconFrame.transform.localPosition = new Vector3(forOpponent ? 1.9f : -1.9f, BadgeIcon.transform.localPosition.y, BadgeIcon.transform.localPosition.z);

        // Left and right margins swap by side, putting the 0.8 margin on the side the badge moves
        // to.
        GuildNameText.margin = new Vector4(forOpponent ? 0.1f : 0.8f, 0, forOpponent ? 0.8f : 0.1f, 0);

        Panel.SetSprite(forOpponent ? "dialog_red" : "dialog_blue");
        InnerPanel.SetSprite(forOpponent ? "dialog_redInt" : "dialog_darkInt");

        return this;
    }

    public override void OnShow()
    {
        base.OnShow();
        tab.SetActive(false);
        IsTouchEnabled = true;

        // Both icons come from the current match of CurrentGuildWar, which must be set before
        // showing.
        int BG = forOpponent ? Managers.GuildWar.CurrentGuildWar.GuildWarData.CurrentMatch.OpponentGuildIcon : Managers.GuildWar.CurrentGuildWar.GuildWarData.CurrentMatch.PlayerGuildIcon;
        BadgeIcon.SetSprite(Managers.Guild.GetIcon(BG).Name);

        // Cleared here and filled only by a successful rankings response.
        GuildNameText.text = string.Empty;
        MessageText.text = string.Empty;

        Loading.SetActive(true);
        NoEntriesMessage.SetActive(false);

        MemberListContainer.Clear();
    }

    public override void OnAfterShow()
    {
        base.OnAfterShow();

        // The loading indicator goes off for any response; on failure nothing else changes.
        Managers.GuildWar.GetCurrentMatchRankings(forOpponent, delegate (GetRankingsResponse response)
        {
            Loading.SetActive(false);

            if (response.Response.Result)
            {
                GuildNameText.text = response.Name;
                MessageText.text = response.Note;
                // Uses the full row count, so rank-0 rows, which are skipped next, still keep the
                // empty message hidden.
                NoEntriesMessage.SetActive(response.Rankings.Count == 0);

                foreach (ServiceRankLeaderboardData data in response.Rankings)
                {
                    // Rank 0 rows are left out of the list.
                    if (data.Rank == 0) continue;

                    LeaderboardEntryView entry = Instantiate(GuildMemberEntryPrefab).GetComponent<LeaderboardEntryView>();
                    entry.initialize(data, _event, forOpponent);

                    entry.transform.SetParent(MemberListContainer.transform, false);
                    // Flags the row whose UserId matches the logged-in player.
                    entry.IsPlayer = data.UserId == Managers.Player.UserID;

                    MemberListContainer.AddLayout(entry.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
                }

                // The scroll length comes from the container height after every entry is added.
                MemberListScroller.ContentLength = MemberListContainer.GetInnerSize().y;
                // Local y is set back to 0 after filling, keeping x and z.
                MemberListContainer.transform.localPosition = new Vector3(MemberListContainer.transform.localPosition.x, 0, MemberListContainer.transform.localPosition.z);
            }
        });
    }

    public override void OnHide()
    {
        // Restores the source tab before the base hide runs.
        tab.SetActive(true);
        base.OnHide();
    }

    public override AbstractGoTween PopInAnimation()
    {
        // Any running panel tween is stopped first. The moves are relative: the opponent side goes
        // +0.3, -5.5, +0.5 (net -4.7) and the player side goes the mirror way.
        Go.killAllTweensWithTarget(Panel.transform);

        GoTweenChain chain = new GoTweenChain();
        chain.autoRemoveOnComplete = true;
        chain.append(new GoTween(Panel.transform, 0.1f, new GoTweenConfig().localPosition(new Vector3(forOpponent ? 0.3f : -0.3f, 0, 0), true).setEaseType(GoEaseType.QuadOut)));
        chain.append(new GoTween(Panel.transform, 0.15f, new GoTweenConfig().localPosition(new Vector3(forOpponent ? -5.5f : 5.5f, 0, 0), true).setEaseType(GoEaseType.CircOut)));
        chain.append(new GoTween(Panel.transform, 0.1f, new GoTweenConfig().localPosition(new Vector3(forOpponent ? 0.5f : -0.5f, 0, 0), true).setEaseType(GoEaseType.QuadOut)));

        return chain;
    }

    public override AbstractGoTween PopOutAnimation()
    {
        Go.killAllTweensWithTarget(Panel.transform);

        GoTweenChain chain = new GoTweenChain();
        chain.autoRemoveOnComplete = true;
        // The reverse moves of -0.5, +5.5 and -0.3 for the opponent net +4.7, returning the panel
        // to where the pop-in began.
        chain.append(new GoTween(Panel.transform, 0.1f, new GoTweenConfig().localPosition(new Vector3(forOpponent? -0.5f : 0.5f, 0, 0), true).setEaseType(GoEaseType.QuadOut)));
        chain.append(new GoTween(Panel.transform, 0.15f, new GoTweenConfig().localPosition(new Vector3(forOpponent ? 5.5f : -5.5f, 0, 0), true).setEaseType(GoEaseType.CircOut)));
        chain.append(new GoTween(Panel.transform, 0.1f, new GoTweenConfig().localPosition(new Vector3(forOpponent ? -0.3f : 0.3f, 0, 0), true).setEaseType(GoEaseType.QuadOut)));

        return chain;
    }

}
