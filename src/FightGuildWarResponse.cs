/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class FightGuildWarResponse : GameServiceResponse
{
	public FightGuildWarResponse (JSONObject json) : base(json)
	{
	}
}
