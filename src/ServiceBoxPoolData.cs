/*
 * Parses a pool entry made of an id and a count from service JSON; the JSON constructor hands off
 * to Map, which runs the base mapping and then reads both keys.
 */
using DorvaDex.Data;

public class ServiceBoxPoolData : DorvaDex.Data.ServiceData
{
    public ServiceBoxPoolData()
    {
    }

    public ServiceBoxPoolData(DorvaDex.Data.JSONObject json)
    {
        Map(json);
    }

    public int ID
    {
        get;
        set;
    }

    public int Count
    {
        get;
        set;
    }

    public override void Map(DorvaDex.Data.JSONObject json)
    {
        base.Map(json);
        ID = DorvaDex.Data.JSONUtils.ToJSONInt(json, "id", 0);
        Count = DorvaDex.Data.JSONUtils.ToJSONInt(json, "count", 0);
    }
}
