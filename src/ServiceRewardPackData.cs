/*
 * Describes a reward pack entry: pack ID, quantity and display order. It can be filled from JSON
 * or built directly in code with the same defaults.
 */
using DorvaDex.Data;

public class ServiceRewardPackData : ServiceData
{
	public ServiceRewardPackData() : base() {}
	
	public ServiceRewardPackData(JSONObject json) : base()
	{ 
		this.Map(json);
	}

	/// <summary>
	/// This constructor implicitly runs the parameterless base constructor and never calls Map. Its
	/// defaults of 1 and 999 match the fallbacks used in Map.
	/// </summary>
	public ServiceRewardPackData( int pack_id, int quant=1, int display_order=999 )
	{ 
		this.ID = pack_id;
		this.Quantity = quant;
		this.Order = display_order;
	}

	public int ID { get; set; }
	public int Quantity { get; set; }
	public int Order { get; set; } // order on event screen (default 999)

	public override void Map(JSONObject json)
	{
		base.Map(json);
		
		this.ID = json.ToJSONInt("id", 0);
		this.Quantity = json.ToJSONInt("quantity", 1);
		this.Order = json.ToJSONInt("order", 999);
	}
}
