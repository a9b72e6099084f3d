/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class DemoteGuildMemberResponse : GameServiceResponse
{
	public DemoteGuildMemberResponse (JSONObject json) : base(json)
	{
	}
}
