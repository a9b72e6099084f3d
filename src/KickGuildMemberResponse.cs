/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class KickGuildMemberResponse : GameServiceResponse
{
	public KickGuildMemberResponse (JSONObject json) : base(json)
	{
	}
}
