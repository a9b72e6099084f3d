/*
 * NewItems holds the items listed under "new_items", or an empty list when the reply has no such
 * field.
 */
using DorvaDex.Data;
using System.Collections.Generic;

public class SalvageCardResponse : GameServiceResponse
{
	
	public List <ServiceUserItemData> NewItems;

	public SalvageCardResponse (JSONObject json) : base(json)
	{
		if(json.HasField("new_items"))
			NewItems = json.ToJSONList<ServiceUserItemData> ("new_items");
		else
			this.NewItems = new List<ServiceUserItemData> ();
	}
}
