/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class AssignGuildLeaderResponse : GameServiceResponse
{
	public AssignGuildLeaderResponse (JSONObject json) : base(json)
	{
	}
}
