/*
 * Holds guild siege state and works out the player's rank and the current siege phase from it. The
 * siege event is read from the events manager on every access. Status and history are replaced
 * whenever a server response carries them, and each broadcasts its own update message.
 * GetSiegePhase compares the event's end times with GameTime.seconds, and GetSiegePhaseEndTime
 * builds on it. The query methods start service coroutines; those that return the Coroutine can be
 * yielded on by callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static DorvaDex.AbstractManagers;
using DorvaDex.Data;
using UnityEngine;

public class GuildSiegeManager : GameManager
{
    /// <summary>
    /// Not cached, so it reflects the events manager's current data and may be null. GetSiegePhase
    /// returns None in that case.
    /// </summary>
    public ServiceEventData SiegeEvent { get { return Managers.Events.GetGuildSiegeEvent(); } }
    public ServiceSiegeStatusData SiegeStatus { get; private set; }
    public List<ServiceSiegeHistoryData> SiegeHistory { get; private set; }

    public override void Startup()
    {
        _status = TManagerStatus.Started;

        // Starting with an empty list lets GetSiegeRank check Count before any history response
        // arrives.
        SiegeHistory = new List<ServiceSiegeHistoryData>();
    }

    public override void Shutdown()
    {
        _status = TManagerStatus.Shutdown;
    }


    #region Data Parsing

    /// <summary>
    /// Status and history are each replaced in full and broadcast independently, so a response
    /// carrying only one of them updates only that one.
    /// </summary>
    public override void OnAPIResponse(JSONObject json)
    {
        if(json.HasField("guild_siege_status"))
        {
            SiegeStatus = json.ToJSONValue<ServiceSiegeStatusData>("guild_siege_status");
            Messenger.Broadcast("GUILD_SIEGE_STATUS_UPDATED");
        }

        if(json.HasField("guild_siege_history"))
        {
            SiegeHistory = json.ToJSONList<ServiceSiegeHistoryData>("guild_siege_history");
            Messenger.Broadcast("GUILD_SIEGE_HISTORY_UPDATED");
        }
    }

    #endregion


    #region Data Accessors

    /// <summary>
    /// Returns the first positive value in this order: the final rank, then the guild's live rank,
    /// then the rank of the first history entry. If none applies it returns -1. For example, with
    /// EndRank 0 and PlayerGuildRank 3 the result is 3.
    /// </summary>
    public int GetSiegeRank()
    {
        if (SiegeStatus != null && SiegeStatus.EndRank > 0)
            return SiegeStatus.EndRank;
        if (SiegeStatus != null && SiegeStatus.PlayerGuildRank > 0)
            return SiegeStatus.PlayerGuildRank;
        if (SiegeHistory != null && SiegeHistory.Count > 0)
            return SiegeHistory.First().Rank;
        return -1;
    }

    /// <summary>
    /// Phases are tested in order, and the first one whose end time has not yet passed wins, so
    /// this relies on the end times increasing. A phase still counts at exactly its end time. For
    /// example, with opt-in ending at 100, matchmaking ending at 200 and the time now 150, the
    /// result is Matchmaking. After ClaimEndTime the result is Over.
    /// </summary>
    public TSiegePhase GetSiegePhase(ServiceEventData e = null)
    {
        if (e == null) e = SiegeEvent;
        if (e == null) return TSiegePhase.None;

        var seconds = GameTime.seconds;
        if (e.OptInEndTime >= seconds) return TSiegePhase.OptIn;
        if (e.MatchmakingEndTime >= seconds) return TSiegePhase.Matchmaking;
        if (e.PrepEndTime >= seconds) return TSiegePhase.Prep;
        if (e.EndTime >= seconds) return TSiegePhase.Battle;
        if (e.ScoringEndTime >= seconds) return TSiegePhase.Scoring;
        if (e.ClaimEndTime >= seconds) return TSiegePhase.Ended;
        return TSiegePhase.Over;
    }

    /// <summary>
    /// When there is no event, the phase is None and the method returns 0 without touching e. Over
    /// also returns 0. Scoring and Ended both report ClaimEndTime.
    /// </summary>
    public long GetSiegePhaseEndTime(ServiceEventData e = null)
    {
        if (e == null) e = SiegeEvent;
        switch (GetSiegePhase(e))
        {
            case TSiegePhase.OptIn: return e.OptInEndTime;
            case TSiegePhase.Matchmaking: return e.MatchmakingEndTime;
            case TSiegePhase.Prep: return e.PrepEndTime;
            case TSiegePhase.Battle: return e.EndTime;
            case TSiegePhase.Scoring:
            case TSiegePhase.Ended:
                return e.ClaimEndTime;
            default:
                return 0;
        }
    }

    #endregion

    #region Queries
    /// <summary>
    /// Returning the Coroutine lets a caller yield until the server reply has been handled. The
    /// void variants below cannot be waited on.
    /// </summary>
    public Coroutine GetGuildSiegeStatus(Action<GameServiceResponse> callback = null)
    {
        return StartCoroutine(Service.GetGuildSiegeStatus(callback));
    }
    public Coroutine SelectUserGuildSiegeLocation(int slotID, Action<GameServiceResponse> callback)
    {
        return StartCoroutine(Service.SelectUserGuildSiegeLocation(slotID, callback));
    }
    public Coroutine SelectGuildSiegeLocation(List<int> slotIDs, List<int> locationIDs, Action<GameServiceResponse> callback)
    {
        return StartCoroutine(Service.SelectGuildSiegeLocation(slotIDs, locationIDs, callback));
    }
    public void SetGuildSiegeDefenseDeck(int deckID, Action<GameServiceResponse> callback)
    {
        StartCoroutine(Service.SetGuildSiegeDefenseDeck(deckID, callback));
    }
    public void JoinGuildSiege(Action<GameServiceResponse> callback)
    {
        StartCoroutine(Service.JoinGuildSiege(callback));
    }
    public void FightGuildSiege(int slotID, Action<GameServiceResponse> callback)
    {
        StartCoroutine(Service.FightGuildSiege(slotID, callback));
    }
    public Coroutine GetGuildSiegeHistory(Action<GameServiceResponse> callback = null)
    {
        return StartCoroutine(Service.GetGuildSiegeHistory(callback));
    }
    public Coroutine GetGuildSiegeCurrentMatchRankings(bool forOpponent, Action<GetRankingsResponse> callback)
    {
        return StartCoroutine(Service.GetGuildSiegeRankingsForCurrentMatch(forOpponent, callback));
    }
    public Coroutine GetGlobalGuildSiegeRankings(Action<GetRankingsResponse> callback)
    {
        return StartCoroutine(Service.GetGuildSiegeRankings(callback));
    }
    #endregion
}
