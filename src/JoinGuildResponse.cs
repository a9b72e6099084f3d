/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class JoinGuildResponse : GameServiceResponse
{
	public JoinGuildResponse (JSONObject json) : base(json)
	{
	}
}
