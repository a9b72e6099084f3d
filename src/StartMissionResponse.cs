/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class StartMissionResponse : GameServiceResponse
{	
	public StartMissionResponse (JSONObject json) : base(json)
	{		
	}
}
