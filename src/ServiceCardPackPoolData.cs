/*
 * Parses a card pack pool rule from service JSON: a minimum and maximum level, a minimum and
 * maximum rarity, and a set number, all of them integers.
 */
using DorvaDex.Data;

public class ServiceCardPackPoolData : DorvaDex.Data.ServiceData
{
    public ServiceCardPackPoolData()
    {
    }

    public ServiceCardPackPoolData(DorvaDex.Data.JSONObject json)
    {
        Map(json);
    }

    public int MinLevel
    {
        get;
        set;
    }

    public int MaxLevel
    {
        get;
        set;
    }

    public int MinRarity
    {
        get;
        set;
    }

    public int MaxRarity
    {
        get;
        set;
    }

    public int Set
    {
        get;
        set;
    }

    /// <summary>
    /// The base mapping runs first. After that, each of the five keys is read on its own and falls
    /// back to 0 when absent.
    /// </summary>
    public override void Map(DorvaDex.Data.JSONObject json)
    {
        base.Map(json);
        MinLevel = DorvaDex.Data.JSONUtils.ToJSONInt(json, "min_level", 0);
        MaxLevel = DorvaDex.Data.JSONUtils.ToJSONInt(json, "max_level", 0);
        MinRarity = DorvaDex.Data.JSONUtils.ToJSONInt(json, "min_rarity", 0);
        MaxRarity = DorvaDex.Data.JSONUtils.ToJSONInt(json, "max_rarity", 0);
        Set = DorvaDex.Data.JSONUtils.ToJSONInt(json, "set", 0);
    }
}
