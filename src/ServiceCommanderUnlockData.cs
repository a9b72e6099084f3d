/*
 * Holds one commander unlock entry mapped from JSON: its ID, the card it unlocks, rank
 * requirement, cost, reward flag and sort order.
 */
using DorvaDex.Data;


public class ServiceCommanderUnlockData : ServiceData
{

	public ServiceCommanderUnlockData() : base()
	{
	}


	public ServiceCommanderUnlockData(JSONObject json) : this()
	{
		Map(json);
	}


	public int ID
	{
		get;
		set;
	}

	public int CardID
	{
		get;
		set;
	}

	public int PVPLevelReq
	{
		get;
		set;
	}

	public int RegularCost
	{
		get;
		set;
	}

	public bool IsReward
	{
		get;
		set;
	}

    public int Order
    {
        get;
        set;
    }


    override public void Map(JSONObject json)
	{
		// Unlike the other Map overrides, base.Map is not called here.
		ID = JSONUtils.ToJSONInt(json, "id");
		// CardID falls back to ID when card_id is missing.
		CardID = JSONUtils.ToJSONInt(json, "card_id", ID);
        PVPLevelReq = JSONUtils.ToJSONInt(json, "rank_req");
        RegularCost = JSONUtils.ToJSONInt(json, "sc_cost");
        // Only a reward value of exactly 1 sets IsReward.
        IsReward = JSONUtils.ToJSONInt(json, "reward") == 1;
        Order = JSONUtils.ToJSONInt(json, "order");

    }

}
