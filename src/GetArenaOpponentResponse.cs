/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class GetArenaOpponentResponse : GameServiceResponse
{
	public GetArenaOpponentResponse (JSONObject json) : base(json)
	{
	}
}
