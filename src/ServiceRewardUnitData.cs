/*
 * Maps one reward unit, such as a card, hero, event or plain ID, by trying several ID keys and
 * several count keys in a fixed order until a non-zero value appears.
 */
using UnityEngine;
using DorvaDex.Data;

public class ServiceRewardUnitData : ServiceData
{
	public ServiceRewardUnitData() : base() {}
	
	public ServiceRewardUnitData(JSONObject json) : base()
	{ 
		this.Map(json);
	}

	public int ID { get; set; }
	public int Level { get; set; }
	public int Number { get; set; }
	public bool IsRandom { get; set; }
	public int Order { get; set; } // order on event screen (default 999)

	public override void Map(JSONObject json)
	{
		base.Map(json);
		
		this.IsRandom = false;
        this.ID = json.ToJSONInt("unit_id", 0);
        // Zero serves as the "not found" marker, so an explicit 0 under "unit_id" falls through to
        // "card_id", then "hero_id", then "event_id".
        if (this.ID == 0)
        {
            this.ID = json.ToJSONInt("card_id", 0);
        }
        if (this.ID == 0)
        {
            this.ID = json.ToJSONInt("hero_id", 0);
        }
        if (this.ID == 0)
        {
            this.ID = json.ToJSONInt("event_id", 0);
        }
		if ( this.ID == 0 )
		{
			// When "id" is the string "random", IsRandom becomes true and ID stays 0.
			if ( json.ToJSONString( "id", string.Empty ) == "random" )
			{
				this.IsRandom = true;
			}
			else
			{
				this.ID = json.ToJSONInt("id", 0);
			}
		}
			
		this.Level = json.ToJSONInt("level", 0);
		this.Number = json.ToJSONInt("num", 0);
        // Number is tried from "num", then "xp", then "points", so {"hero_id":3,"xp":50} gives ID
        // 3 and Number 50.
        if(this.Number == 0)
        {
            this.Number = json.ToJSONInt("xp", 0);
        }
        if (this.Number == 0)
        {
            this.Number = json.ToJSONInt("points", 0);
        }

        // A count can never map to 0, because an all-zero or missing count is forced to 1.
        if (this.Number == 0)
        {
            this.Number = 1;
        }

        this.Order = json.ToJSONInt("order", 999);
	}
}
