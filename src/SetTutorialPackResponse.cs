/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class SetTutorialPackResponse : GameServiceResponse
{	
	public SetTutorialPackResponse (JSONObject json) : base(json)
	{		
	}	
}
