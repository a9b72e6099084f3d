/*
 * Holds one boost reward entry from service JSON: a level, four float amounts (gold, card, token
 * and stones) and an integer duration. An instance can be built empty and filled through the
 * properties, or built from JSON, in which case the constructor runs Map.
 */
using DorvaDex.Data;

public class ServiceBoostRewardData : DorvaDex.Data.ServiceData
{
    public ServiceBoostRewardData()
    {
    }

    public ServiceBoostRewardData(DorvaDex.Data.JSONObject json)
    {
        Map(json);
    }

    public int Level
    {
        get;
        set;
    }

    public float Gold
    {
        get;
        set;
    }

    public float Card
    {
        get;
        set;
    }

    public float Token
    {
        get;
        set;
    }

    public float Stones
    {
        get;
        set;
    }

    public int Duration
    {
        get;
        set;
    }

    /// <summary>
    /// Runs the base mapping first and then reads each field from its own key, passing 0 as the
    /// fallback every time.
    /// </summary>
    public override void Map(DorvaDex.Data.JSONObject json)
    {
        base.Map(json);
        Level = DorvaDex.Data.JSONUtils.ToJSONInt(json, "level", 0);
        Gold = DorvaDex.Data.JSONUtils.ToJSONFloat(json, "gold", 0);
        Card = DorvaDex.Data.JSONUtils.ToJSONFloat(json, "card", 0);
        Token = DorvaDex.Data.JSONUtils.ToJSONFloat(json, "token", 0);
        Stones = DorvaDex.Data.JSONUtils.ToJSONFloat(json, "stones", 0);
        Duration = DorvaDex.Data.JSONUtils.ToJSONInt(json, "duration", 0);
    }
}
