/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class SkipTutorialResponse : GameServiceResponse
{	
	public SkipTutorialResponse (JSONObject json) : base(json)
	{		
	}
}
