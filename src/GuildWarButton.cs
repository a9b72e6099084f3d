/*
 * Keeps a guild war button current: it shows the player's guild icon, the opponent's icon while a
 * match is live, and a countdown label. OnEnable subscribes OnUpdateGuildWarStatus to two
 * messenger events, runs it once, and starts Timer, which redraws the countdown every second.
 * OnDisable removes both listeners. Update asks the guild war manager for fresh status once no war
 * is current and the scheduled start time has passed, and _updatingGuildWar keeps that request
 * from repeating every frame.
 */
using UnityEngine;
using System.Collections;
using LanviMex.Utils;
using TMPro;

public class GuildWarButton : MonoBehaviour
{
    public tk2dSprite OwnGuildIcon;
    public tk2dSprite[] GuildIcons;

    public GameObject TimerFrame;
    public TextMeshPro TimerText;

    private ServiceGuildWarMatchData model;
    private bool matchStarted = false;
    /// <summary>
    /// Set when a status request is sent from Update; it blocks further requests from that path.
    /// </summary>
    private bool _updatingGuildWar;

    void OnEnable()
    {
        Messenger.AddListener("MY_GUILD_UPDATED", OnUpdateGuildWarStatus);
        Messenger.AddListener("GUILD_WAR_STATUS_UPDATED", OnUpdateGuildWarStatus);
        OnUpdateGuildWarStatus();

        StartCoroutine(Timer());
    }

    void OnDisable()
    {
        StopCoroutine(Timer());
        Messenger.RemoveListener("MY_GUILD_UPDATED", OnUpdateGuildWarStatus);
        Messenger.RemoveListener("GUILD_WAR_STATUS_UPDATED", OnUpdateGuildWarStatus);
    }

    private IEnumerator Timer()
    {
        while(true)
        {
            RefreshCountdownDisplay();

            yield return new WaitForSeconds(1);
        }
    }

    void Update()
    {
        if (Managers.GuildWar.CurrentGuildWar == null && Managers.GuildWar.NextGuildWarStartTime <= DorvaDex.AbstractManagers.GameTime.seconds && !_updatingGuildWar)
        {
            _updatingGuildWar = true;
            Managers.GuildWar.GetGuildWarStatus();
        }
    }

    private void OnUpdateGuildWarStatus()
    {
        // "guildNone" serves both as the icon for a player without a guild and as the marker that
        // keeps opponent icons blank below.
        string icon = Managers.Guild.PlayerHasGuild ? Managers.Guild.GetIcon(Managers.Guild.Guild.Icon).Name : "guildNone";

        if (OwnGuildIcon != null)
        {
            OwnGuildIcon.SetSprite(icon);
        }
        
        model = Managers.GuildWar.CurrentGuildWar == null ? null : Managers.GuildWar.CurrentGuildWar.GuildWarData.CurrentMatch;

        foreach (tk2dSprite sprite in GuildIcons)
        {
            // An opponent icon is shown only when the current time is inside the war's start and
            // end times, the match's own StartTime has passed, and the player has a guild;
            // otherwise every slot shows "guildNone".
            bool matchStarted = (bool)model ? (Managers.GuildWar.CurrentGuildWar.EndTime > DorvaDex.AbstractManagers.GameTime.seconds && Managers.GuildWar.CurrentGuildWar.StartTime < DorvaDex.AbstractManagers.GameTime.seconds) : false;
            bool matchInProgress = (bool)model ? model.StartTime < DorvaDex.AbstractManagers.GameTime.seconds : false;
            sprite.SetSprite(matchStarted && matchInProgress && icon != "guildNone" ? Managers.Guild.GetIcon(model.OpponentGuildIcon).Name : "guildNone");
        }

        RefreshCountdownDisplay();
    }

    private void RefreshCountdownDisplay()
    {
        // The countdown is used while a war is active and current, or while the next start is
        // still in the future; any other state falls through to the fixed "Coming Soon!" text.
        if ((Managers.GuildWar.GuildWarActive && Managers.GuildWar.CurrentGuildWar != null) || Managers.GuildWar.NextGuildWarStartTime > DorvaDex.AbstractManagers.GameTime.seconds)
        {
            if (TimerFrame != null)
            {
                TimerFrame.SetActive(true);
            }

            // An active war counts down to its EndTime; otherwise the label counts down to
            // NextGuildWarStartTime with a localized "Starts in " prefix.
            if (Managers.GuildWar.GuildWarActive)
            {
                long timeLeft = Managers.GuildWar.CurrentGuildWar.EndTime - DorvaDex.AbstractManagers.GameTime.seconds;
                ScreenUtil.ShowCountdown(TimerText, timeLeft, LocalizationUtil.LocalizeUI("Ended"), string.Empty, true, true);
            }
            else
            {
                long timeLeft = Managers.GuildWar.NextGuildWarStartTime - DorvaDex.AbstractManagers.GameTime.seconds;
                ScreenUtil.ShowCountdown(TimerText, timeLeft, string.Empty, LocalizationUtil.LocalizeUI("Starts in") + " ", false, false);
            }
        }
        else
        {
            TimerText.text = "Coming Soon!";

            if (TimerFrame != null)
            {
                TimerFrame.SetActive(true);
            }
        }
    }

}
