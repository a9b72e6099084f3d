/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class SetGuildMessageResponse : GameServiceResponse
{
	public SetGuildMessageResponse (JSONObject json) : base(json)
	{
	}
}
