/*
 * Fills a siege result screen for the player's guild and its opponent, either from live siege
 * status or from one siege history record, and sets the animator's "victory" flag. The live
 * overload derives the winner from points and update times, marks unknown ranks as "??", and sets
 * a reward message that depends on the siege phase. The history overload takes the win flag as
 * given and shows or hides the opponent score, banner and points depending on whether the record
 * has an opponent guild. Both overloads end in setRankIcon, which compares the displayed rank with
 * the next older entry in Managers.GuildSiege.SiegeHistory to pick an up, down or unchanged arrow.
 */
using UnityEngine;
using System;
using TMPro;
using LanviMex.Utils;

public class GuildSiegeVictoryDefeat : MonoBehaviour
{
    public Animator Animator;

    // Player guild data
    public TextMeshPro PlayerGuildName;
    public tk2dSprite PlayerGuildIcon;
    public TextMeshPro PlayerGuildRank;
    public TextMeshPro PlayerGuildPoints;

    // Opponent guild data
    public TextMeshPro OpponentGuildName;
    public tk2dSprite OpponentGuildIcon;
    public TextMeshPro OpponentGuildRank;
    public TextMeshPro OpponentGuildPoints;

    // Extras
    public TextMeshPro SiegeDateText;
    public TextMeshPro ClaimMessageText;
    public TextMeshPro ParticipateMessageText;
    public tk2dSprite PlayerRankIcon;

    // Event UI allows for objects including player or enemy score and the "your guild banner" 
    public GameObject PlayerScore;
    public GameObject OppScore;
    public GameObject Banner;
    public void Init(ServiceSiegeStatusData siegeData)
    {
        // Set player guild data
        PlayerGuildName.SetText(Managers.Guild.Guild.Name);
        PlayerGuildIcon.SetSprite(Managers.Guild.GetIcon(Managers.Guild.Guild.Icon).Name);
        string playerRank = "??";

        // A rank of 0 or less is shown as "??", e.g. EndRank 0 gives "Rank #??".
        if (siegeData.EndRank > 0)
        {
            playerRank = siegeData.EndRank.ToString();
        }

        // The template is localized first and only then is the number swapped in for "{0}", so
        // translations can move the placeholder.
        PlayerGuildRank.SetText(LocalizationUtil.LocalizeUI("Rank #{0}").Replace("{0}", playerRank));
        PlayerGuildPoints.SetText(LocalizationUtil.LocalizeUI("{0} points").Replace("{0}", siegeData.Points.ToString()));

        // Set opponent guild data
        OpponentGuildName.SetText(siegeData.OpponentGuildName);
        OpponentGuildIcon.SetSprite(Managers.Guild.GetIcon(siegeData.OpponentGuildIcon).Name);
        string oppRank = "??";

        if (siegeData.OpponentEndRank > 0)
        {
            oppRank = siegeData.OpponentEndRank.ToString();
        }

        OpponentGuildRank.SetText(LocalizationUtil.LocalizeUI("Rank #{0}").Replace("{0}", oppRank));
        OpponentGuildPoints.SetText(LocalizationUtil.LocalizeUI("{0} points").Replace("{0}", siegeData.OpponentPoints.ToString()));

        // More points wins. On a tie, zero points each is a loss; otherwise the guild whose last
        // update came earlier wins, e.g. both at 500 with LastUpdateTime 100 and
        // LastEnemyUpdateTime 120 gives a victory.
        bool playerWon = siegeData.Points > siegeData.OpponentPoints;
        if (siegeData.Points == siegeData.OpponentPoints)
        {
            if (siegeData.Points == 0)
            {
                playerWon = false;
            }
            else
            {
                playerWon = siegeData.LastUpdateTime < siegeData.LastEnemyUpdateTime;
            }
        }

        Animator.SetBool("victory", playerWon);

        // Live results never show a date; the label is optional and may be unassigned.
        if (SiegeDateText)
        {
            SiegeDateText.gameObject.SetActive(false);
        }

        // Passing -1 makes setRankIcon compare against SiegeHistory[0], the entry at index -1 + 1.
        setRankIcon(siegeData.EndRank, -1);

        // During the Scoring phase rewards are not final, so a calculating message is shown
        // instead of the mailbox notice.
        if (Managers.GuildSiege.GetSiegePhase() == TSiegePhase.Scoring)
        {
            ClaimMessageText.text = LocalizationUtil.LocalizeUI("Calculating rankings & rewards...");
        }
        else
        {
            string message = LocalizationUtil.LocalizeMessage("Check your mailbox for rewards soon. It can take up to {x} hours to appear.", "Mailbox Update Message");
            string time = LocalizationUtil.LocalizeMessage("a few");
            
            // A delay of 0 or less keeps the localized "a few" in place of a number of hours.
            if (Managers.Player.ConfigData.MailboxRewardDelay > 0)
            {
                time = Managers.Player.ConfigData.MailboxRewardDelay.ToString();
            }

            message = message.Replace("{x}", time);
            ClaimMessageText.text = message;
        }
    }

    public void Init(ServiceSiegeHistoryData historyData, int historyIndex)
    {
        // An opponent guild ID of 0 switches the layout to the single-guild form: no opponent
        // score, no banner, no points, and the participate message shown.
        bool isPlayerContinuingInTheSiege = historyData.OpponentGuildID != 0;

        if (PlayerScore != null)
        {
            // The player's score block sits at x -3.3 next to the opponent block, or at -1.35 when
            // the opponent block is hidden.
            float posX = isPlayerContinuingInTheSiege ? -3.3f : -1.35f;
            PlayerScore.transform.position = new Vector3(posX, PlayerScore.transform.position.y, PlayerScore.transform.position.z);
        }

        if (OppScore != null)
        {
            OppScore.SetActive(isPlayerContinuingInTheSiege);
        }

        if (Banner != null)
        {
            Banner.SetActive(isPlayerContinuingInTheSiege);
        }

        if (ParticipateMessageText != null)
        {
            ParticipateMessageText.gameObject.SetActive(!isPlayerContinuingInTheSiege);
        }

        // Set player guild data
        PlayerGuildName.SetText(Managers.Guild.Guild.Name);
        PlayerGuildIcon.SetSprite(Managers.Guild.GetIcon(Managers.Guild.Guild.Icon).Name);
        PlayerGuildRank.SetText(LocalizationUtil.LocalizeUI("Rank #{0}").Replace("{0}", historyData.Rank.ToString()));
        PlayerGuildPoints.gameObject.SetActive(isPlayerContinuingInTheSiege);
        // The text is filled even when the points label is hidden.
        PlayerGuildPoints.SetText(LocalizationUtil.LocalizeUI("{0} points").Replace("{0}", historyData.Points.ToString()));

        // Set opponent guild data
        OpponentGuildName.SetText(historyData.OpponentGuildName);
        OpponentGuildIcon.SetSprite(Managers.Guild.GetIcon(historyData.OpponentGuildIcon).Name);
        OpponentGuildRank.SetText(LocalizationUtil.LocalizeUI("Rank #{0}").Replace("{0}", historyData.OpponentRank.ToString()));
        OpponentGuildPoints.SetText(LocalizationUtil.LocalizeUI("{0} points").Replace("{0}", historyData.OpponentPoints.ToString()));
        
        Animator.SetBool("victory", historyData.IsWin);

        // An empty date leaves the date label in whatever state it already had.
        if (historyData.Date != String.Empty)
        {
            SiegeDateText.gameObject.SetActive(true);
            SiegeDateText.text = historyData.Date;
        }

        // historyIndex lets the arrow compare this record with the one after it in SiegeHistory.
        setRankIcon(historyData.Rank, historyIndex);
    }

    /// <summary>
    /// Hides the arrow, then shows it only when an entry exists at currentIndex + 1 and currentRank
    /// is above 0. A lower number is a better rank, so a previous rank of 3 with a current rank of
    /// 5 gives the down arrow, and 5 then 3 gives the up arrow.
    /// </summary>
    private void setRankIcon(int currentRank, int currentIndex)
    {
        PlayerRankIcon.gameObject.SetActive(false);

        if (Managers.GuildSiege.SiegeHistory.Count > (currentIndex + 1) && currentRank > 0)
        {
            PlayerRankIcon.gameObject.SetActive(true);
            var previousHistory = Managers.GuildSiege.SiegeHistory[currentIndex + 1];
            int previousRank = previousHistory.Rank;

            if (previousRank < currentRank)
            {
                PlayerRankIcon.SetSprite("iconRank_dwn");
            }
            else if (previousRank == currentRank)
            {
                PlayerRankIcon.SetSprite("iconRank_still");
            }
            else
            {
                PlayerRankIcon.SetSprite("iconRank_up");
            }
        }
    }
}
