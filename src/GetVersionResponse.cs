/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class GetVersionResponse : GameServiceResponse
{	
	public GetVersionResponse (JSONObject json) : base(json)
	{
	}
}
