/*
 * DiscoveredCards holds the ints listed under "discovered_cards", or an empty list when the reply
 * lacks that field.
 */
using DorvaDex.Data;
using System.Collections.Generic;

public class DiscoveredCardsResponse : GameServiceResponse
{
	public List<int> DiscoveredCards;

	public DiscoveredCardsResponse (JSONObject json) : base(json)
	{
		if (json.HasField ("discovered_cards"))
			DiscoveredCards = json.ToJSONIntList ("discovered_cards");
		else
			DiscoveredCards = new List<int> ();
	}


}
