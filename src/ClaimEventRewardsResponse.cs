/*
 * Builds rewards from the "rewards" object when the reply has one; otherwise rewards stays null.
 */
using DorvaDex.Data;

public class ClaimEventRewardsResponse : GameServiceResponse
{
	public ClaimEventRewardsResponse (JSONObject json) : base(json)
	{
		if(json.HasField("rewards"))
			rewards = new ServiceRewardData(json.GetField("rewards"));	
	}	
	
	public ServiceRewardData rewards { get; set; }

}
