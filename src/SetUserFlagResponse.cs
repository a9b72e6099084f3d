/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class SetUserFlagResponse : GameServiceResponse
{
	public SetUserFlagResponse (JSONObject json) : base(json)
	{		
	}	
}
