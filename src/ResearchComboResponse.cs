/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class ResearchComboResponse : GameServiceResponse
{
	public ResearchComboResponse (JSONObject json) : base(json)
	{		
	}
}
