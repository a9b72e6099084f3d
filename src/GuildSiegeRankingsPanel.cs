/*
 * Slides a guild siege rankings panel in and out and fills it with leaderboard rows for either the
 * player's guild or the opponent guild, chosen by IsOpponent. Show and Hide each start a coroutine
 * that flips _isOpen at once, disables UIItem while a three-step tween chain plays (0.1 + 0.15 +
 * 0.1 = 0.35 s), and then re-enables it. After its slide, ShowRoutine asks the siege manager for
 * the current match rankings, and OnRankingsUpdate builds one entry per ranked member. IsOpponent
 * also mirrors the slide direction, so the two panels move toward opposite sides.
 */
using UnityEngine;
using System.Collections;
using TMPro;

public class GuildSiegeRankingsPanel : MonoBehaviour
{
    public bool IsOpponent = false;
    public Transform Panel;
    public tk2dSprite BadgeIcon;
    public TextMeshPro GuildNameText;
    public TextMeshPro MessageText;
    public tk2dUIScrollableArea MemberListScroller;
    public tk2dUILayoutContainerSizer MemberListContainer;
    public GameObject Loading;
    public GameObject NoEntriesMessage;
    public tk2dUIItem UIItem;
    public GameObject GuildMemberEntryPrefab;

    /// <summary>
    /// Siege event captured when the panel opens and handed to every entry built from the response.
    /// </summary>
    private ServiceEventData _event;
    private bool _isOpen;

    public void Toggle()
    {
        if (_isOpen)
        {
            Hide();
        }
        else
        {
            Show();
        }
    }

    public void Show()
    {
        StartCoroutine(ShowRoutine());
    }

    private IEnumerator ShowRoutine()
    {
        _isOpen = true;
        UIItem.enabled = false;
        // Labels and the list are reset before the request so stale rows from an earlier open
        // never show while Loading is visible.
        _event = Managers.GuildSiege.SiegeEvent;
        Managers.Audio.PlaySound("UI/lanvimex_swipe");

        int badgeID = IsOpponent ? Managers.GuildSiege.SiegeStatus.OpponentGuildIcon : Managers.Guild.Guild.Icon;
        BadgeIcon.SetSprite(Managers.Guild.GetIcon(badgeID).Name);
        GuildNameText.text = string.Empty;
        MessageText.text = string.Empty;
        Loading.SetActive(true);
        NoEntriesMessage.SetActive(false);
        MemberListContainer.Clear();

        // Drops any tweens still running on the panel so a new slide does not stack on an
        // unfinished one.
        Go.killAllTweensWithTarget(Panel.transform);
        GoTweenChain panelAnim = new GoTweenChain();
        // The three relative offsets add up to a net shift: own panel -0.3 + 5.5 - 0.5 = 4.7,
        // opponent panel 0.3 - 5.5 + 0.5 = -4.7; HideRoutine applies the exact opposite, so a show
        // followed by a hide returns the panel to where it started.
        panelAnim.append(new GoTween(Panel.transform, 0.1f, new GoTweenConfig().localPosition(new Vector3(IsOpponent ? 0.3f : -0.3f, 0f, 0f), true).setEaseType(GoEaseType.QuadOut)));
        panelAnim.append(new GoTween(Panel.transform, 0.15f, new GoTweenConfig().localPosition(new Vector3(IsOpponent ? -5.5f : 5.5f, 0f, 0f), true).setEaseType(GoEaseType.QuadIn)));
        panelAnim.append(new GoTween(Panel.transform, 0.1f, new GoTweenConfig().localPosition(new Vector3(IsOpponent ? 0.5f : -0.5f, 0f, 0f), true).setEaseType(GoEaseType.QuadOut)));
        Go.addTween(panelAnim);

        // Waits out the 0.35 s chain before accepting input again.
        yield return new WaitForSeconds(0.35f);
        UIItem.enabled = true;

        // Yields on the manager's request; OnRankingsUpdate is called with the response.
        yield return Managers.GuildSiege.GetGuildSiegeCurrentMatchRankings(IsOpponent, OnRankingsUpdate);
    }

    private void OnRankingsUpdate(GetRankingsResponse response)
    {
        Loading.SetActive(false);

        // On a failed result only the loading indicator is hidden, leaving the name, note and list
        // empty.
        if (response.Response.Result)
        {
            GuildNameText.text = response.Name;
            MessageText.text = response.Note;
            // Decided from the full response count, before rank-0 rows are skipped below.
            NoEntriesMessage.SetActive(response.Rankings.Count == 0);

            foreach (ServiceRankLeaderboardData data in response.Rankings)
            {
                // Rows with rank 0 get no entry in the list.
                if (data.Rank == 0)
                {
                    continue;
                }

                LeaderboardEntryView entryView = Instantiate(GuildMemberEntryPrefab).GetComponent<LeaderboardEntryView>();
                entryView.initialize(data, _event, IsOpponent, false);
                entryView.transform.SetParent(MemberListContainer.transform, false);
                // Marks the row that belongs to the local player.
                entryView.IsPlayer = data.UserId == Managers.Player.UserID;
                MemberListContainer.AddLayout(entryView.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
            }

            // The scroll range is taken from the laid-out container height, so it is set only
            // after every row has been added.
            MemberListScroller.ContentLength = MemberListContainer.GetInnerSize().y;
            // Resets the list's y to 0 so it starts scrolled to the top.
            MemberListContainer.transform.localPosition = new Vector3(MemberListContainer.transform.localPosition.x, 0f, MemberListContainer.transform.localPosition.z);
        }
    }

    public void Hide()
    {
        StartCoroutine(HideRoutine());
    }

    private IEnumerator HideRoutine()
    {
        _isOpen = false;
        UIItem.enabled = false;
        Managers.Audio.PlaySound("UI/lanvimex_swipe");

        GoTweenChain panelAnim = new GoTweenChain();
        panelAnim.append(new GoTween(Panel.transform, 0.1f, new GoTweenConfig().localPosition(new Vector3(IsOpponent ? -0.5f : 0.5f, 0f, 0f), true).setEaseType(GoEaseType.QuadOut)));
        panelAnim.append(new GoTween(Panel.transform, 0.15f, new GoTweenConfig().localPosition(new Vector3(IsOpponent ? 5.5f : -5.5f, 0f, 0f), true).setEaseType(GoEaseType.QuadIn)));
        panelAnim.append(new GoTween(Panel.transform, 0.1f, new GoTweenConfig().localPosition(new Vector3(IsOpponent ? -0.3f : 0.3f, 0f, 0f), true).setEaseType(GoEaseType.QuadOut)));
        Go.addTween(panelAnim);

        yield return new WaitForSeconds(0.35f);
        UIItem.enabled = true;
    }
}
