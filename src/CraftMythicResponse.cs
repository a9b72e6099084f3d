/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class CraftMythicResponse : GameServiceResponse
{	
	public CraftMythicResponse (JSONObject json) : base(json)
	{		
	}
}
