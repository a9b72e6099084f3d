/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class StartArenaBattleResponse : GameServiceResponse
{
	public StartArenaBattleResponse (JSONObject json) : base(json)
	{
	}
}
