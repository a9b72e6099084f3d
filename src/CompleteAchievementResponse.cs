/*
 * Besides the base parsing, fills NewCards from "new_units", or with an empty list when that field
 * is absent, while Rewards is built from "rewards" only when present and otherwise stays null.
 */
using DorvaDex.Data;
using System.Collections.Generic;

public class CompleteAchievementResponse : GameServiceResponse
{	
	public List <ServiceDeckCardData> NewCards;
	public ServiceRewardData Rewards;

	public CompleteAchievementResponse (JSONObject json) : base(json)
	{
		if(json.HasField("new_units"))
			NewCards = json.ToJSONList<ServiceDeckCardData> ("new_units");
		else
			NewCards = new List <ServiceDeckCardData> ();

		if(json.HasField("rewards"))
			Rewards = new ServiceRewardData(json.GetField("rewards"));
	}
}
