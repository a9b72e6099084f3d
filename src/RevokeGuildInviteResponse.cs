/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class RevokeGuildInviteResponse : GameServiceResponse
{
	public RevokeGuildInviteResponse (JSONObject json) : base(json)
	{
	}
}
