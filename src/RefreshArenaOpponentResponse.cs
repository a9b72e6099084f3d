/*
 * Reads a refreshed arena opponent, keeping the rival id and the first hunting target.
 */
using UnityEngine;
using System.Collections.Generic;
using DorvaDex.Data;

public class RefreshArenaOpponentResponse : GameServiceResponse
{
    public RefreshArenaOpponentResponse(JSONObject json) : base(json)
    {
        if (json.HasField("hunting_targets"))
        {
            // Both values are read only when hunting_targets is present; otherwise OpponentID is 0
            // and Opponent is null.
            OpponentID = json.ToJSONInt("new_rival", 0);
            List<ServiceOpponentData> opponentData = json.ToJSONList<ServiceOpponentData>("hunting_targets");
            // Only the first target is kept; an empty list sets Opponent to null.
            if (opponentData.Count > 0)
            {
                Opponent = opponentData[0];
            }
            else
            {
                Opponent = null;
            }
        }
    }
    public int OpponentID { get; private set; }
    public ServiceOpponentData Opponent { get; private set; }
}
