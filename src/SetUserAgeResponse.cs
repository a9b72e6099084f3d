/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class SetUserAgeResponse : GameServiceResponse
{	
	public SetUserAgeResponse (JSONObject json) : base(json)
	{		
	}
}
