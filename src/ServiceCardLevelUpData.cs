/*
 * Parses the service result of a card level-up: the unit index, the number of level-ups, the value
 * under "sp" and the next cost.
 */
using UnityEngine;
using DorvaDex.Data;

public class ServiceCardLevelUpData : DorvaDex.Data.ServiceData
{
	public ServiceCardLevelUpData()
	{
	}

    public ServiceCardLevelUpData(DorvaDex.Data.JSONObject json)
    {
        Map(json);
    }

    public int UnitIndex
    {
        get;
        set;
    }

    public int NumLevelUps
    {
        get;
        set;
    }

    public int NewSP
    {
        get;
        set;
    }

	public int NewCost
	{
		get;
		set;
	}

    public override void Map(DorvaDex.Data.JSONObject json)
    {
        base.Map(json);
        // A missing "unit_index" gives -1 rather than 0; each of the other fields falls back to 0.
        UnitIndex = DorvaDex.Data.JSONUtils.ToJSONInt(json, "unit_index", -1);
        NumLevelUps = DorvaDex.Data.JSONUtils.ToJSONInt(json, "level_ups", 0);
        NewSP = DorvaDex.Data.JSONUtils.ToJSONInt(json, "sp", 0);
        NewCost = DorvaDex.Data.JSONUtils.ToJSONInt(json, "next_cost", 0);
    }
}
