/*
 * Holds one guild war match as two mirrored sides, the player's guild from the us_ fields and the
 * opponent from the them_ fields, each with name, rank, kills, icon and a leader list. It also
 * holds a result code and start and end times. The parameterless constructor and Map both leave
 * the leader lists non-null, so callers can iterate them without null checks.
 */
using System.Collections.Generic;
using DorvaDex.Data;

public class ServiceGuildWarMatchData : ServiceData
{
    /// <summary>
    /// Codes compared against Result; a missing result field maps to MATCH_RESULT_MISSED because
    /// the default read is 0.
    /// </summary>
    public const int MATCH_RESULT_MISSED = 0;
    public const int MATCH_RESULT_WIN = 1;
    public const int MATCH_RESULT_LOSS = 2;

    public ServiceGuildWarMatchData()
    {
        PlayerLeaders = new List<ServiceRankLeaderboardData>();
        OpponentLeaders = new List<ServiceRankLeaderboardData>();
    }

    /// <summary>
    /// Map assigns both leader lists in every path, so this constructor needs no list setup of its
    /// own.
    /// </summary>
    public ServiceGuildWarMatchData(JSONObject json) 
    { 
        Map (json);
    }
        
    #region Public Members
    public int MatchID { get; set; }
    public string PlayerGuildName { get; set; }
    public int PlayerGuildRank { get; set; }
    public int PlayerGuildKills { get; set; }
    public int PlayerGuildIcon { get; set; }
    public List<ServiceRankLeaderboardData> PlayerLeaders { get; set; }

    public string OpponentGuildName { get; set; }
    public int OpponentGuildRank { get; set; }
    public int OpponentGuildKills { get; set; }
    public int OpponentGuildIcon { get; set; }
    public List<ServiceRankLeaderboardData> OpponentLeaders { get; set; }

    public int Result { get; set; }
    public long StartTime { get; set; }
    public long EndTime { get; set; }
    #endregion Public Members

    #region ServiceData methods

    public override void Map(JSONObject json)
    {
        base.Map(json);

        MatchID = json.ToJSONInt("id", 0);

        PlayerGuildName = json.ToJSONString("us_name", string.Empty);
        // The owning guild war data overwrites this with its own guild_rank after the match is
        // mapped.
        PlayerGuildRank = json.ToJSONInt("guild_rank", 0);
        PlayerGuildKills = json.ToJSONInt("us_kills", 0);
        PlayerGuildIcon = json.ToJSONInt("us_icon", 0);
        
        // A missing us_leaders field gives an empty list rather than null, and them_leaders below
        // is handled the same way.
        if(json.HasField("us_leaders"))
            PlayerLeaders = json.ToJSONList<ServiceRankLeaderboardData>("us_leaders");
        else
            PlayerLeaders = new List<ServiceRankLeaderboardData>();

        OpponentGuildName = json.ToJSONString("them_name", string.Empty);
        OpponentGuildRank = json.ToJSONInt("enemy_guild_rank", 0);
        OpponentGuildKills = json.ToJSONInt("them_kills", 0);
        OpponentGuildIcon = json.ToJSONInt("them_icon", 0);

        if(json.HasField("them_leaders"))
            OpponentLeaders = json.ToJSONList<ServiceRankLeaderboardData>("them_leaders");
        else
            OpponentLeaders = new List<ServiceRankLeaderboardData>();
            
        Result = json.ToJSONInt("result", 0); 
        StartTime = json.ToJSONLong("start_time", 0); 
        EndTime = json.ToJSONLong("end_time", 0);
    }
    #endregion
}
