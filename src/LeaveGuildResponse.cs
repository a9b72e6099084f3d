/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class LeaveGuildResponse : GameServiceResponse
{
	public LeaveGuildResponse (JSONObject json) : base(json)
	{
	}
}
