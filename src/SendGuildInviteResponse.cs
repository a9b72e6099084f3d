/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class SendGuildInviteResponse : GameServiceResponse
{
	public SendGuildInviteResponse (JSONObject json) : base(json)
	{
	}
}
