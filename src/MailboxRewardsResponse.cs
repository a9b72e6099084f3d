/*
 * Reads "new_units" and "rewards" on every reply without HasField checks, passing null as the
 * rewards fallback.
 */
using System.Collections.Generic;
using DorvaDex.Data;

public class MailboxRewardsResponse : GameServiceResponse
{
	public List <ServiceDeckCardData> NewCards;
	public ServiceRewardData Rewards;

	public MailboxRewardsResponse (JSONObject json) : base(json)
	{
		NewCards = json.ToJSONList<ServiceDeckCardData> ("new_units");
		Rewards = json.ToJSONValue<ServiceRewardData> ("rewards", null);
	}
}
