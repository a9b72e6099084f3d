/*
 * Unpacks a leaderboard response. It reads an optional "rankings" block with its refresh time,
 * title, note and rows. It also reads the ranking index that the server echoes back in a "request"
 * object.
 */
using UnityEngine;
using System.Collections.Generic;
using LanviMex.Data;
using DorvaDex.Data;

public class GetRankingsResponse : GameServiceResponse
{
    public GetRankingsResponse(JSONObject json) : base (json)
    {
        if (json.HasField("rankings"))
        {
            JSONObject rankings = json.GetField ("rankings");
            // No default is given here, unlike the neighbouring fields that fall back to empty
            // strings.
            NextUpdateTime = rankings.ToJSONInt("next_update_time");
            Name = rankings.ToJSONString("name", string.Empty);
            Note = rankings.ToJSONString("note", string.Empty);
            Rankings = rankings.ToJSONList<ServiceRankLeaderboardData> ("data");
        }

        if (json.HasField ("request"))
        {
            // The index comes from the echoed request rather than from the rankings block, and
            // falls back to 0.
            RankingIndex = json.GetField("request").ToJSONInt("ranking_index", 0);
        }
    }

    public int NextUpdateTime { get; set; } 
    public string Name { get; set; }
    public string Note { get; set; }
    public List<ServiceRankLeaderboardData> Rankings { get; set; }
    public int RankingIndex { get; set; }
}
