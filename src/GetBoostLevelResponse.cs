/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class GetBoostLevelResponse : GameServiceResponse
{
	public GetBoostLevelResponse (JSONObject json) : base(json)
	{		
	}
}
