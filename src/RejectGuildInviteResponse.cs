/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class RejectGuildInviteResponse : GameServiceResponse
{
	public RejectGuildInviteResponse (JSONObject json) : base(json)
	{
	}
}
