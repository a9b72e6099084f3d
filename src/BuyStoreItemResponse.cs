/*
 * Sets the inherited NewCards from "new_units", or to a new empty list when the reply has no such
 * field.
 */
using DorvaDex.Data;
using System.Collections.Generic;

public class BuyStoreItemResponse : PurchasableItemResponse
{
	public BuyStoreItemResponse (JSONObject json) : base (json)
	{
		if(json.HasField("new_units"))
			NewCards = json.ToJSONList<ServiceDeckCardData> ("new_units");
		else
			NewCards = new List<ServiceDeckCardData>();
	}
}
