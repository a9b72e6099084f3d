/*
 * Lists the guild war history rankings with the player's guild badge. OnShow sets the badge from
 * the current match, clears the texts and list, and turns on the loading indicator. OnAfterShow
 * requests the history and, on success, fills the list while skipping rank-0 rows.
 */
using UnityEngine;
using TMPro;
using LanviMex.Utils;

public class GuildWarHistoryPopup : Popup
{
    // Public
    public tk2dSprite BadgeIcon;
    public TextMeshPro GuildNameText;
    public TextMeshPro MessageText;

    public tk2dUIScrollableArea GuildListScroller;
    public tk2dUILayoutContainerSizer GuildListContainer;

    public GameObject Loading;
    public GameObject NoEntriesMessage;

    public GameObject GuildEntryPrefab;

    public GuildWarHistoryPopup Init()
    {
        base.Init();
        return this;
    }

    public override void OnShow()
    {
        base.OnShow();
        IsTouchEnabled = true;

        BadgeIcon.gameObject.SetActive(true);
        // Reads the player guild icon through CurrentGuildWar's current match, so that chain must
        // be present when the popup shows.
        int BG = Managers.GuildWar.CurrentGuildWar.GuildWarData.CurrentMatch.PlayerGuildIcon;
        BadgeIcon.SetSprite(Managers.Guild.GetIcon(BG).Name);

        GuildNameText.text = string.Empty;
        MessageText.text = string.Empty;

        Loading.SetActive(true);
        NoEntriesMessage.SetActive(false);

        GuildListContainer.Clear();
    }

    public override void OnAfterShow()
    {
        base.OnAfterShow();

        Managers.GuildWar.GetGuildWarHistory(delegate (GetRankingsResponse response)
        {
            // Loading is hidden for any response; a failed one leaves the list and texts empty.
            Loading.SetActive(false);

            if (response.Response.Result)
            {
                GuildNameText.text = response.Name;
                MessageText.text = response.Note;
                // Based on the raw count, so rows later skipped for rank 0 still count as entries.
                NoEntriesMessage.SetActive(response.Rankings.Count == 0);

                foreach (ServiceRankLeaderboardData data in response.Rankings)
                {
                    if (data.Rank == 0) continue;

                    LeaderboardEntryView entry = Instantiate(GuildEntryPrefab).GetComponent<LeaderboardEntryView>();
                    // Entries here are initialised from the row data alone, with no event or side.
                    entry.initialize(data);

                    entry.transform.SetParent(GuildListContainer.transform, false);
                    entry.IsPlayer = data.UserId == Managers.Player.UserID;

                    GuildListContainer.AddLayout(entry.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
                }

                GuildListScroller.ContentLength = GuildListContainer.GetInnerSize().y;
                // After filling, the container's local y is reset to 0 while x and z are kept.
                GuildListContainer.transform.localPosition = new Vector3(GuildListContainer.transform.localPosition.x, 0, GuildListContainer.transform.localPosition.z);
            }
        });
    }
}
