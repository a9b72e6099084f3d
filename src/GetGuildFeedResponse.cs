/*
 * Feed lists the guild activity entries under "guild_feed"; without that field it stays null
 * rather than empty.
 */
using System.Collections.Generic;
using DorvaDex.Data;

public class GetGuildFeedResponse : GameServiceResponse
{
	public GetGuildFeedResponse (JSONObject json) : base(json)
	{
		if (json.HasField ("guild_feed")) {
			
			Feed = json.ToJSONList <ServiceGuildActivityData> ("guild_feed");
		}
	}

	public List<ServiceGuildActivityData> Feed { get; private set; }
}
