/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class PromoteGuildMemberResponse : GameServiceResponse
{
	public PromoteGuildMemberResponse (JSONObject json) : base(json)
	{
	}
}
