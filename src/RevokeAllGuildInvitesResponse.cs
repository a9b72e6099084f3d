/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class RevokeAllGuildInvitesResponse : GameServiceResponse
{
	public RevokeAllGuildInvitesResponse (JSONObject json) : base(json)
	{
	}
}
