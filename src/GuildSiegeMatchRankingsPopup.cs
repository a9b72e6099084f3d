/*
 * Shows the current siege match ranking list for either the player's guild or the opposing guild,
 * in a panel that slides in from that guild's side of the screen. Init records the side, event and
 * source tab, and mirrors the whole layout by forOpponent: anchor, panel, inner panel, badge, name
 * margins and panel sprites. OnShow hides the source tab, sets the badge, clears the texts and
 * list, and turns on the loading indicator. OnAfterShow requests the rankings and fills the list
 * in the callback. OnHide shows the source tab again.
 */
using UnityEngine;
using TMPro;
using LanviMex.Utils;

public class GuildSiegeMatchRankingsPopup : Popup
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
    /// Hidden while the popup is shown and re-activated in OnHide, so it must be set by Init before
    /// either runs.
    /// </summary>
    private GameObject tab;
    ServiceEventData _event;

    public GuildSiegeMatchRankingsPopup Init(ServiceEventData eventData, bool opponent, GameObject sourceTab)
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
        // Mirrored layout example: for the opponent the anchor is MiddleRight, the panel sits at x
        // 2.85, the inner panel at -0.5 and the badge at 1.9; the own-guild side negates each x.
        CameraAnchor.AnchorPoint = forOpponent ? tk2dBaseSprite.Anchor.MiddleRight : tk2dBaseSprite.Anchor.MiddleLeft;

        Panel.transform.localPosition = new Vector3(forOpponent ? 2.85f : -2.85f, Panel.transform.localPosition.y, Panel.transform.localPosition.z);

        InnerPanel.transform.localPosition = new Vector3(forOpponent ? -0.5f : 0.5f, InnerPanel.transform.localPosition.y, InnerPanel.transform.localPosition.z);

        BadgeIcon.transform.localPosition = new Vector3(forOpponent ? 1.9f : -1.9f, BadgeIcon.transform.localPosition.y, BadgeIcon.transform.localPosition.z);
        // The frame copies the badge's y and z, so it stays aligned with the badge whatever the
        // frame's own offsets were.
        BadgeIconFrame.transform.localPosition = new Vector3(forOpponent ? 1.9f : -1.9f, BadgeIcon.transform.localPosition.y, BadgeIcon.transform.localPosition.z);

        // The wider 0.8 margin goes on the right for the opponent and on the left otherwise, the
        // same side the badge is moved to.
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

        // The opponent's icon comes from the siege status, while the player's comes from their own
        // guild.
        int BG = forOpponent ? Managers.GuildSiege.SiegeStatus.OpponentGuildIcon : Managers.Guild.Guild.Icon;
        BadgeIcon.SetSprite(Managers.Guild.GetIcon(BG).Name);

        // Texts stay empty until the rankings response fills them.
        GuildNameText.text = string.Empty;
        MessageText.text = string.Empty;

        Loading.SetActive(true);
        NoEntriesMessage.SetActive(false);

        MemberListContainer.Clear();
    }

    public override void OnAfterShow()
    {
        base.OnAfterShow();

        // The loading indicator is hidden for any response; on failure the list stays empty and
        // the empty message stays off.
        Managers.GuildSiege.GetGuildSiegeCurrentMatchRankings(forOpponent, delegate (GetRankingsResponse response)
        {
            Loading.SetActive(false);

            if (response.Response.Result)
            {
                GuildNameText.text = response.Name;
                MessageText.text = response.Note;
                // The empty message is based on the raw count, before rank-0 rows are skipped
                // below, so a response holding only rank-0 rows shows an empty list without the
                // message.
                NoEntriesMessage.SetActive(response.Rankings.Count == 0);

                foreach (ServiceRankLeaderboardData data in response.Rankings)
                {
                    // Rows with rank 0 are not listed.
                    if (data.Rank == 0) continue;

                    LeaderboardEntryView entry = Instantiate(GuildMemberEntryPrefab).GetComponent<LeaderboardEntryView>();
                    entry.initialize(data, _event, forOpponent);

                    entry.transform.SetParent(MemberListContainer.transform, false);
                    // Marks the row belonging to the logged-in player.
                    entry.IsPlayer = data.UserId == Managers.Player.UserID;

                    MemberListContainer.AddLayout(entry.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
                }

                MemberListScroller.ContentLength = MemberListContainer.GetInnerSize().y;
                // After filling, the container's local y is reset to 0 while x and z are kept.
                MemberListContainer.transform.localPosition = new Vector3(MemberListContainer.transform.localPosition.x, 0, MemberListContainer.transform.localPosition.z);
            }
        });
    }

    public override void OnHide()
    {
        // The source tab is restored before the base hide logic runs.
        tab.SetActive(true);
        base.OnHide();
    }

    public override AbstractGoTween PopInAnimation()
    {
        // Moves are relative to the current position. For the opponent they are +0.3, -5.5 and
        // +0.5, a net -4.7; the own-guild side mirrors this to +4.7.
        Go.killAllTweensWithTarget(Panel.transform);

        GoTweenChain chain = new GoTweenChain();
        // The chain is removed from the tween system once it finishes.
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
        // For the opponent the moves are -0.5, +5.5 and -0.3, a net +4.7 that undoes the pop-in;
        // the own-guild side is mirrored.
        chain.append(new GoTween(Panel.transform, 0.1f, new GoTweenConfig().localPosition(new Vector3(forOpponent? -0.5f : 0.5f, 0, 0), true).setEaseType(GoEaseType.QuadOut)));
        chain.append(new GoTween(Panel.transform, 0.15f, new GoTweenConfig().localPosition(new Vector3(forOpponent ? 5.5f : -5.5f, 0, 0), true).setEaseType(GoEaseType.CircOut)));
        chain.append(new GoTween(Panel.transform, 0.1f, new GoTweenConfig().localPosition(new Vector3(forOpponent ? -0.3f : 0.3f, 0, 0), true).setEaseType(GoEaseType.QuadOut)));

        return chain;
    }

}
