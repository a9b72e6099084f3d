/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class AcceptGuildInviteResponse : GameServiceResponse
{
	public AcceptGuildInviteResponse (JSONObject json) : base(json)
	{
	}
}
