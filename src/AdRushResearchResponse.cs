/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class AdRushResearchResponse : GameServiceResponse
{
	public AdRushResearchResponse (JSONObject json) : base(json)
	{		
	}
}
