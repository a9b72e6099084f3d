/*
 * Wraps a play-card result, keeping the updated battle state when "battle_data" is returned.
 */
using UnityEngine;
using DorvaDex.Data;

public class PlayCardResponse : GameServiceResponse
{
    public PlayCardResponse(JSONObject json) : base(json)
    {
        if (json.HasField("battle_data"))
        {
            BattleData = new ServiceCombatData(json.GetField("battle_data"));
        }
    }

    public ServiceCombatData BattleData { get; private set; }
    public int CardUID { get; private set; }
    public int Card2UID { get; private set; }
}
