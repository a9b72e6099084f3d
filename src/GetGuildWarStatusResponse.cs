/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class GetGuildWarStatusResponse : GameServiceResponse
{
	public GetGuildWarStatusResponse (JSONObject json) : base (json)
	{
	}
}
