/*
 * Guild is built from the "guild_info" object when present and stays null otherwise; only this
 * class sets it.
 */
using DorvaDex.Data;

public class GetGuildInfoResponse : GameServiceResponse
{
	
	public GetGuildInfoResponse (JSONObject json) : base(json)
	{
		if(json.HasField("guild_info"))
			this.Guild = new ServiceGuildData(json.GetField("guild_info"));
	}

	public ServiceGuildData Guild { get; private set; }	
	
}
