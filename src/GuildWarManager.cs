/*
 * Tracks the guild war schedule and the current war event from server responses. It also keeps
 * local records per event in PlayerPrefs: the last match ID, whether that match's results were
 * viewed, the last point totals of both guilds, and which wars the player has seen. The per-match
 * keys are built from CurrentGuildWar.EventID, so those properties and GetLastMatchResult need
 * CurrentGuildWar to have been set by an active war response. The service request methods pass
 * their callbacks through, and the ranking and history wrappers skip a null callback.
 */
using System;
using DorvaDex.Data;
using UnityEngine;

[AddComponentMenu("Tyrant/Managers/Guild War Manager")]
public class GuildWarManager : GameManager
{
    public long NextGuildWarStartTime { get; private set; }
    public bool GuildWarActive { get; private set; }

    public ServiceEventData CurrentGuildWar { get; private set; }

    /// <summary>
    /// Returns -1 when nothing has been stored for this event. Storing a new match ID also resets
    /// the viewed flag to 0, so each new match starts unviewed.
    /// </summary>
    public int LastMatchID
    {
        get
        {
            return PlayerPrefs.GetInt("guild_war_last_match." + CurrentGuildWar.EventID, -1);
        }
        set
        {
            PlayerPrefs.SetInt("guild_war_last_match." + CurrentGuildWar.EventID, value);
            PlayerPrefs.SetInt("guild_war_last_match_results_viewed." + CurrentGuildWar.EventID, 0);
        }
    }

    /// <summary>
    /// True only when the stored flag is exactly 1, which GetLastMatchResult writes.
    /// </summary>
    public bool LastMatchResultsViewed
    {
        get
        {
            return PlayerPrefs.GetInt("guild_war_last_match_results_viewed." + CurrentGuildWar.EventID, 0) == 1;
        }
    }

    /// <summary>
    /// Both point totals are kept per event and default to 0 for an event with nothing stored.
    /// </summary>
    public int LastPlayerGuildPoints
    {
        get
        {
            return PlayerPrefs.GetInt("guild_war_last_player_guild_points." + CurrentGuildWar.EventID, 0);
        }
        set
        {
            PlayerPrefs.SetInt("guild_war_last_player_guild_points." + CurrentGuildWar.EventID, value);
        }
    }

    public int LastOpponentGuildPoints
    {
        get
        {
            return PlayerPrefs.GetInt("guild_war_last_opponent_guild_points." + CurrentGuildWar.EventID, 0);
        }
        set
        {
            PlayerPrefs.SetInt("guild_war_last_opponent_guild_points." + CurrentGuildWar.EventID, value);
        }
    }

    public override void Startup()
    {
        _status = TManagerStatus.Started;
    }

    public override void Shutdown()
    {
        _status = TManagerStatus.Shutdown;
    }

    #region Data Parsing
    /// <summary>
    /// The next start time and the active flag update independently. Event data is parsed only
    /// while GuildWarActive is true, which may have been set by an earlier response because the
    /// flag persists. Each parse builds a new ServiceEventData, so matches and the current match
    /// from earlier responses are dropped unless this response sends them again.
    /// </summary>
    public override void OnAPIResponse(JSONObject json)
    {
        if (json.HasField("guild_war_next_start"))
        {
            NextGuildWarStartTime = json.ToJSONLong("guild_war_next_start");
        }

        if(json.HasField("guild_war_active"))
        {
            GuildWarActive = json.ToJSONBool("guild_war_active");
        }

        if(GuildWarActive && json.HasField("guild_war_event_data"))
        {
            CurrentGuildWar = new ServiceEventData(json.GetField("guild_war_event_data"));

            if(json.HasField("guild_war_matches"))
            {
                // Every match is given the guild's current rank, so each match object carries it
                // without needing the parent event.
                CurrentGuildWar.GuildWarData.Matches = json.ToJSONList<ServiceGuildWarMatchData>("guild_war_matches");
                foreach (var m in CurrentGuildWar.GuildWarData.Matches)
                {
                    m.PlayerGuildRank = CurrentGuildWar.GuildWarData.GuildRank;
                }
            }

            if(json.HasField("guild_war_current_match"))
            {
                CurrentGuildWar.GuildWarData.CurrentMatch = new ServiceGuildWarMatchData(json.GetField("guild_war_current_match"));
                CurrentGuildWar.GuildWarData.CurrentMatch.PlayerGuildRank = CurrentGuildWar.GuildWarData.GuildRank;
                // The current match takes its start time from the war data's MatchStartTime rather
                // than from its own JSON.
                CurrentGuildWar.GuildWarData.CurrentMatch.StartTime = CurrentGuildWar.GuildWarData.MatchStartTime;
            }
        
            // Both broadcasts happen only when event data was parsed, so a response that only
            // updates the schedule or the active flag stays silent.
            Messenger.Broadcast("GUILD_WAR_STATUS_UPDATED");
            Messenger.Broadcast("EVENTS_UPDATED");
        }
    }
    #endregion

    #region service requests

    public void GetGuildWarStatus(Action<GetGuildWarStatusResponse> callback = null)
    {
        StartCoroutine(Service.GetGuildWarStatus(callback));
    }

    public void FightGuildWar(Action<FightGuildWarResponse> callback)
    {
        StartCoroutine(Service.FightGuildWar(callback));
    }

    /// <summary>
    /// Marks the results as viewed even when no match is found. When LastMatchID matches nothing,
    /// for example the default -1, it returns a placeholder match with Result 0 instead of null.
    /// Matches must already be set.
    /// </summary>
    public ServiceGuildWarMatchData GetLastMatchResult()
    {
        PlayerPrefs.SetInt("guild_war_last_match_results_viewed." + CurrentGuildWar.EventID, 1);

        var result = CurrentGuildWar.GuildWarData.Matches.Find(x => x.MatchID == LastMatchID);
        if (result == null)
        {
            result = new ServiceGuildWarMatchData();
            result.Result = 0;
        }

        return result;
    }

    public void GetEventRankings(Action<GetRankingsResponse> callback)
    {
        // Uses the current war's event ID, so CurrentGuildWar must be set before calling. The
        // wrapper lets the callback be null.
        StartCoroutine(Service.GetEventRankings(CurrentGuildWar.EventID, res =>
        {
            if (callback != null)
            {
                callback(res);
            }
        }));
    }

    public void GetGuildEventRankings(Action<GetRankingsResponse> callback)
    {
        StartCoroutine(Service.GetGuildEventRankings(CurrentGuildWar.EventID, res =>
        {
            if (callback != null)
            {
                callback(res);
            }
        }));
    }

    public void GetCurrentMatchRankings(bool forOpponent, Action<GetRankingsResponse> callback)
    {
        StartCoroutine(Service.GetGuildWarRankingsForCurrentMatch(forOpponent, res =>
        {
            if (callback != null)
            {
                callback(res);
            }
        }));
    }

    public void GetGuildWarHistory(Action<GetRankingsResponse> callback)
    {
        StartCoroutine(Service.GetGuildWarHistory(res =>
        {
            if (callback != null)
            {
                callback(res);
            }
        }));
    }

    /// <summary>
    /// Uses its own key per event, separate from the per-match keys, and any stored value above 0
    /// counts as seen.
    /// </summary>
    public bool HasSeenGuildWar(int eventID)
    {
        return PlayerPrefs.GetInt("guildWar." + eventID, 0) > 0;
    }

    public void MarkGuildWarAsSeen(int eventID)
    {
        PlayerPrefs.SetInt("guildWar." + eventID, 1);
    }
    #endregion
}
