/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class SetUserNameResponse : GameServiceResponse
{	
	public SetUserNameResponse (JSONObject json) : base(json)
	{		
	}	
}
